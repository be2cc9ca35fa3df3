// The host's part. As the mod loader: puts the plug-in on a new GameObject and sends it Start. As the game:
// reads standard input, a command a line (play EVENT OBJECT, hide OBJECT, destroy OBJECT, stage NAME, frame).
using System;
using System.Collections.Generic;
using AC6SoundFix;
using UnityEngine;
using UnityEngine.SceneManagement;

GameObject manager = new GameObject("BepInEx_Manager");
manager.AddComponent<AC6SoundFixPlugin>();
manager.SendMessage("Start");

Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
GameObject Find(string name)
{
    if (!objects.TryGetValue(name, out GameObject go))
        objects[name] = go = new GameObject(name);
    return go;
}

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (w.Length > 0 ? w[0] + " " + w.Length : "")
    {
        case "play 3": RoR2.Util.PlaySound(w[1], Find(w[2])); break;
        case "hide 2": Find(w[1]).SetActive(false); break;
        case "destroy 2": GameObject.Destroy(Find(w[1])); break;
        case "stage 2": SceneManager.LoadScene(w[1]); break;
        case "frame 1": manager.SendMessage("Update"); break;
        default: Console.WriteLine("unknown command: " + line); break;
    }
}
