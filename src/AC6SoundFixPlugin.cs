/*
 * Keeps looping sound events that are started through the game's PlaySound helpers from playing on
 * after their source is gone. Awake reads configured Play=Stop event pairs into two lookup tables.
 * Start locates the sound engine's StopPlayingID by reflection and patches each matching PlaySound
 * overload with a prefix and a postfix. The postfix records the playing ID of each configured loop
 * against its GameObject; the prefix stops older copies before a repeat start, or drops entries
 * when the paired stop event plays. Update and scene changes force-stop remaining entries through
 * the shared loops list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AC6SoundFix
{
    /// <summary>
    /// Harmony patches feed the shared static tables, and Update runs the sweep.
    /// </summary>
    [BepInPlugin("eltalia.ac6soundfix", "AC6SoundFix", "1.0.0")]
    public class AC6SoundFixPlugin : BaseUnityPlugin
    {
        // map: event Play -> event Stop pasangannya
        private static readonly Dictionary<string, string> playToStop =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds every configured stop event name so the prefix can recognise a stop call without
        /// scanning the play map; matching ignores case.
        /// </summary>
        private static readonly HashSet<string> stopEvents =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private static ConfigEntry<string> loopPairs;

        // AkSoundEngine.StopPlayingID(uint playingID)
        private static MethodInfo miStopPlayingID;

        // loop yang sedang berjalan
        private class Loop { public GameObject go; public string play; public uint id; }
        /// <summary>
        /// One entry per playing ID that the postfix captured and that has not yet been stopped or
        /// swept; only play names that are keys of playToStop ever get in.
        /// </summary>
        private static readonly List<Loop> loops = new List<Loop>();

        private static ManualLogSource log;
        private static int stoppedCount;

        private void Awake()
        {
            log = Logger;
            loopPairs = Config.Bind("General", "LoopEvents",
                "Play_AC6BoostSoundsLoop=Stop_AC6BoostSoundsLoop",
                "Pasangan event loop Wwise: Play=Stop, pisahkan dengan koma.");

            // Example: "Play_A=Stop_A, Play_B, x=y=z" gives Play_A mapped to Stop_A after
            // trimming, while "Play_B" (one part) and "x=y=z" (three parts) are skipped; a
            // repeated play name keeps the last stop name.
            foreach (string pair in loopPairs.Value.Split(','))
            {
                string[] kv = pair.Split('=');
                if (kv.Length != 2) continue;
                string play = kv[0].Trim(), stop = kv[1].Trim();
                if (play.Length == 0 || stop.Length == 0) continue;
                playToStop[play] = stop;
                stopEvents.Add(stop);
            }

            // tindakan defensif: ganti stage = loop aman berhenti
            SceneManager.activeSceneChanged += (a, b) => StopAll("pindah stage");
        }

        private void Start()
        {
            // Any failure during setup is logged instead of escaping, so the plugin object and its
            // Update sweep stay alive.
            try { Setup(); }
            catch (Exception e) { Logger.LogError("Gagal setup: " + e); }
        }

        private void Setup()
        {
            // method StopPlayingID dari AkSoundEngine (asli Wwise)
            Type tEngine = FindType("AkSoundEngine");
            if (tEngine != null)
                miStopPlayingID = tEngine.GetMethod("StopPlayingID",
                    BindingFlags.Public | BindingFlags.Static,
                    null, new Type[] { typeof(uint) }, null);
            // Without StopPlayingID nothing is patched, so no loops are tracked and StopId does
            // nothing.
            if (miStopPlayingID == null)
            {
                Logger.LogError("AkSoundEngine.StopPlayingID tidak ditemukan.");
                return;
            }

            Type tUtil = FindType("RoR2.Util");
            if (tUtil == null)
            {
                Logger.LogError("RoR2.Util tidak ditemukan.");
                return;
            }

            // Patches are applied only after both reflection lookups succeed.
            Harmony h = new Harmony("eltalia.ac6soundfix");
            HarmonyMethod pre = new HarmonyMethod(typeof(AC6SoundFixPlugin)
                .GetMethod("PlaySoundPrefix", BindingFlags.Static | BindingFlags.NonPublic));
            HarmonyMethod post = new HarmonyMethod(typeof(AC6SoundFixPlugin)
                .GetMethod("PlaySoundPostfix", BindingFlags.Static | BindingFlags.NonPublic));

            int patched = 0;
            foreach (MethodInfo m in tUtil.GetMethods(
                BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name != "PlaySound") continue;
                // Only overloads returning a uint playing ID, non-generic, with a string name
                // first and a GameObject second are patched, because the prefix and postfix read
                // exactly those two arguments and the result.
                if (m.ReturnType != typeof(uint) || m.IsGenericMethod) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length < 2 || ps[0].ParameterType != typeof(string)
                    || ps[1].ParameterType != typeof(GameObject)) continue;

                h.Patch(m, prefix: pre, postfix: post);
                patched++;
            }
            Logger.LogInfo("AC6SoundFix aktif (" + patched
                + " fungsi PlaySound dipantau, " + playToStop.Count + " loop).");
        }

        /// <summary>
        /// Returns the first type with this full name from any loaded assembly; an assembly whose
        /// GetType throws is skipped rather than ending the search.
        /// </summary>
        private static Type FindType(string fullName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = null;
                try { t = a.GetType(fullName, false); } catch { }
                if (t != null) return t;
            }
            return null;
        }

        // hentikan proses Wwise secara paksa (langsung ke engine asli)
        private static void StopId(uint id)
        {
            // An ID of zero stands for no playing instance.
            if (id == 0u || miStopPlayingID == null) return;
            try { miStopPlayingID.Invoke(null, new object[] { id }); stoppedCount++; }
            catch { /* diamkan */ }
        }

        private static void StopAll(string reason)
        {
            int n = 0;
            // n counts entries visited, not successful stops, since StopId swallows invoke errors.
            for (int i = loops.Count - 1; i >= 0; i--) { StopId(loops[i].id); n++; }
            loops.Clear();
            if (n > 0 && log != null)
                log.LogInfo("Menghentikan " + n + " loop (" + reason + ").");
        }

        // (string name, GameObject go, ...) -> __args[0]=nama, __args[1]=objek
        private static void PlaySoundPrefix(object[] __args)
        {
            try
            {
                string play = __args[0] as string;
                if (play == null) return;
                GameObject go = __args[1] as GameObject;

                // A repeat Play of a loop on the same object stops the earlier instance first, so
                // only the newest ID stays tracked.
                if (playToStop.ContainsKey(play))
                {
                    // sebelum mulai loop baru, berhentikan loop lama dari objek & event yang sama
                    for (int i = loops.Count - 1; i >= 0; i--)
                    {
                        if (loops[i].go == go && string.Equals(loops[i].play, play,
                            StringComparison.OrdinalIgnoreCase))
                        {
                            StopId(loops[i].id);
                            loops.RemoveAt(i);
                        }
                    }
                }
                else if (stopEvents.Contains(play))
                {
                    // game meminta Stop_<loop>: normalnya jalan; sekalian beres-beres
                    for (int i = loops.Count - 1; i >= 0; i--)
                    {
                        // This lookup cannot miss, because the postfix adds only play names that
                        // are keys of playToStop and the map is not changed after Awake.
                        if (loops[i].go == go && string.Equals(
                            playToStop[loops[i].play], play, StringComparison.OrdinalIgnoreCase))
                        {
                            StopId(loops[i].id);
                            loops.RemoveAt(i);
                        }
                    }
                }
            }
            catch { }
        }

        // ambil playingID yang dikembalikan
        private static void PlaySoundPostfix(object[] __args, uint __result)
        {
            try
            {
                string play = __args[0] as string;
                // A zero result means nothing started, so there is no ID to track.
                if (play == null || __result == 0u) return;
                if (!playToStop.ContainsKey(play)) return;

                // Runs after the prefix has removed older copies, so the list holds one entry per
                // object and loop event.
                loops.Add(new Loop { go = __args[1] as GameObject, play = play, id = __result });
            }
            catch { }
        }

        // penyapu: entry yang objeknya sudah hilang/non-aktif di-stop paksa
        private void Update()
        {
            for (int i = loops.Count - 1; i >= 0; i--)
            {
                GameObject go = loops[i].go;
                // The Unity null check also catches destroyed objects, and an object that is
                // inactive in the hierarchy is treated as gone too, so its loop is stopped.
                if (go == null || !go.activeInHierarchy)
                {
                    StopId(loops[i].id);
                    loops.RemoveAt(i);
                    Logger.LogInfo("Loop yatim dihentikan (objek sudah hilang).");
                }
            }
        }
    }
}
