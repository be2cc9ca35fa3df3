// Stand-in for the Wwise sound engine: each posted event gets a new playing ID, kept until it is stopped.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    public static readonly HashSet<uint> PlayingIDs = new HashSet<uint>();
    private static uint lastID;

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        uint id = ++lastID;
        PlayingIDs.Add(id);
        Console.WriteLine("[Wwise] play " + id + " " + eventName + " on " + gameObject.name);
        return id;
    }

    public static void StopPlayingID(uint playingID)
    {
        PlayingIDs.Remove(playingID);
        Console.WriteLine("[Wwise] stop " + playingID);
    }
}
