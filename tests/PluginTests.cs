/*
 * Tests the AC6SoundFix plug-in through RoR2.Util.PlaySound and the stub engine's PlayingIDs set.
 * A static constructor writes a LoopEvents list of play=stop pairs, captures the console and
 * starts the plug-in once. Each test plays events on new objects and checks which IDs were
 * stopped: by a replay, by the paired stop event, by an Update after a destroy or hide, or by a
 * scene load. Log assertions search the console text of every test run so far.
 */
using System;
using System.IO;
using AC6SoundFix;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The plug-in's state is static and Harmony's patch is process-wide: it is loaded once, as the loader does,
// and each test uses its own objects.
public class PluginTests
{
    private static readonly StringWriter output = new StringWriter();
    private static readonly GameObject manager = new GameObject("BepInEx_Manager");

    static PluginTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        // The stub ConfigFile splits a line at its first '=' only, so the whole list stays one
        // value. PLAY_C=Stop_C follows Play_C=Old to show which pair wins.
        File.WriteAllText("BepInEx/config/eltalia.ac6soundfix.cfg", "[General]\nLoopEvents = "
            + "Play_A=Stop_A, junk, =Stop_X, Play_Y=, a=b=c,  play_b = STOP_B , Play_C=Old, PLAY_C=Stop_C\n");
        // The console is redirected before Start, so the startup line is captured.
        Console.SetOut(output);
        manager.AddComponent<AC6SoundFixPlugin>();
        manager.SendMessage("Start");
    }

    private static uint Play(string soundString, GameObject go) => RoR2.Util.PlaySound(soundString, go);
    private static bool Playing(uint id) => AkSoundEngine.PlayingIDs.Contains(id);

    [Fact]
    public void StartSkipsBadPairsAndLaterPlayOverwrites()
    {
        // The three loops are Play_A, play_b and a single Play_C entry. The later PLAY_C pair
        // replaced Play_C=Old, so Old leaves the ID playing and Stop_C ends it.
        Assert.Contains("AC6SoundFix aktif (1 fungsi PlaySound dipantau, 3 loop).", output.ToString());
        GameObject go = new GameObject("dup");
        uint c = Play("Play_C", go);
        Play("Old", go);
        Assert.True(Playing(c));
        Play("Stop_C", go);
        Assert.False(Playing(c));
    }

    [Fact]
    public void TracksConfiguredLoopsOnly()
    {
        GameObject go = new GameObject("track");
        uint loop = Play("Play_A", go), junk = Play("junk", go), noStop = Play("Play_Y", go);
        GameObject.Destroy(go);
        // Play_Y stays playing because its pair has no stop event, and junk is no pair at all.
        manager.SendMessage("Update");
        Assert.False(Playing(loop));
        Assert.True(Playing(junk));
        Assert.True(Playing(noStop));
    }

    [Fact]
    public void RepeatedPlayStopsOlderIdOnSameObjectOnly()
    {
        GameObject ship = new GameObject("ship"), drone = new GameObject("drone");
        // play_a matches Play_A in another case and stops only ship's first ID.
        uint first = Play("Play_A", ship), other = Play("Play_A", drone), second = Play("play_a", ship);
        Assert.False(Playing(first));
        Assert.True(Playing(other));
        Assert.True(Playing(second));
    }

    [Fact]
    public void StopEventStopsThatPairOnThatObject()
    {
        GameObject ship = new GameObject("ship"), drone = new GameObject("drone");
        uint a = Play("Play_A", ship), b = Play("Play_B", ship), droneA = Play("Play_A", drone);
        Play("stop_a", ship);
        Assert.False(Playing(a));
        Assert.True(Playing(b));
        Assert.True(Playing(droneA));
        Play("STOP_B", ship);
        Assert.False(Playing(b));
    }

    [Fact]
    public void SweepStopsLoopsOfDestroyedAndHiddenObjects()
    {
        GameObject gone = new GameObject("gone"), hidden = new GameObject("hidden"), alive = new GameObject("alive");
        uint a = Play("Play_A", gone), b = Play("Play_A", hidden), c = Play("Play_A", alive);
        GameObject.Destroy(gone);
        hidden.SetActive(false);
        manager.SendMessage("Update");
        Assert.False(Playing(a));
        Assert.False(Playing(b));
        Assert.True(Playing(c));
        Assert.Contains("Loop yatim dihentikan (objek sudah hilang).", output.ToString());
    }

    [Fact]
    public void StageChangeStopsEveryTrackedLoop()
    {
        // Loading a scene first stops loops left by earlier tests, so the next load reports
        // exactly the two started here.
        SceneManager.LoadScene("before");
        GameObject ship = new GameObject("ship"), drone = new GameObject("drone");
        uint a = Play("Play_A", ship), b = Play("Play_B", drone), junk = Play("junk", ship);
        SceneManager.LoadScene("moon");
        Assert.False(Playing(a));
        Assert.False(Playing(b));
        Assert.True(Playing(junk));
        Assert.Contains("Menghentikan 2 loop (pindah stage).", output.ToString());
    }
}
