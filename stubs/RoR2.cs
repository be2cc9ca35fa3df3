// Stand-in for the game's RoR2.Util: PlaySound hands the event on to the sound engine.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public static class Util
    {
        // Not inlined, so that callers go through the Harmony patch.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            return AkSoundEngine.PostEvent(soundString, gameObject);
        }
    }
}
