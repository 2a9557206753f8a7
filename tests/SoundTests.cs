/*
 * Tests the AudioManager singleton through its private bgmSource and sfxSources fields and the
 * (source, clip, volume) entries in Host.SoundsPlayed. The tests cover the song started at boot,
 * and the BGM rules for a repeat, a pause, a resume and a stop. They also cover how the master,
 * BGM and SFX settings scale later plays and overwrite what is playing, and the pool of ten SFX
 * sources that returns -1 when all are busy. The rest covers random, group and weighted picks,
 * pausing all SFX, a manager read before its Awake, and one manager lasting across scene loads.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static TestGame;

public class SoundTests
{
    private static AudioManager Audio => AudioManager.Instance;
    private static AudioSource Bgm => Field<AudioSource>(Audio, "bgmSource");
    private static AudioSource Sfx(int id) => Field<System.Collections.Generic.List<AudioSource>>(Audio, "sfxSources")[id];
    private static AudioClip Clip(string name) => Host.SoundsPlayed.First(s => s.clip.name == name).clip;
    /// <summary>
    /// The most recent play recorded by the host.
    /// </summary>
    private static (AudioSource source, AudioClip clip, float volume) Last => Host.SoundsPlayed[^1];

    [Fact]
    public void GameStartPlaysTheSongLoopingAndSoundsPlayByName()
    {
        Boot();
        // Boot plays MoleSong at volume 0.8 on the looping BGM source.
        Assert.Equal(("MoleSong", 0.8f), (Last.clip.name, Last.volume));
        Assert.True(Bgm.loop);
        Assert.True(Bgm.isPlaying);

        // PlaySFX returns the index in sfxSources of the source it used.
        int id = Audio.PlaySFX("SFX_Dig", false, 0.5f);
        Assert.Same(Sfx(id), Last.source);
        Assert.Equal(("SFX_Dig", 0.5f), (Last.clip.name, Last.volume));
        Assert.False(Sfx(id).loop);
    }

    [Fact]
    public void BgmIgnoresARepeatOfThePlayingSongAndPausesResumesAndStops()
    {
        Boot();
        int played = Host.SoundsPlayed.Count;
        // A repeat of the playing song is ignored, including its new volume and loop flag, and an
        // unknown name only logs. Nothing new is played.
        Audio.PlayBGM("MoleSong", false, 0.2f);
        Audio.PlayBGM("NoSuchSong");
        Assert.Equal(played, Host.SoundsPlayed.Count);
        Assert.True(Logged("BGM未找到: NoSuchSong"));
        Assert.True(Bgm.isPlaying && Bgm.loop);
        Assert.Equal(0.8f, Bgm.volume);

        // The song is paused at 1 s and a second passes before the resume. Playback goes on from
        // about 1 s, so the pause keeps the position.
        Host.Run(1f);
        Audio.ToggleBGM();
        Host.Run(1f);
        Assert.False(Bgm.isPlaying);
        Audio.ResumeBGM();
        Assert.True(Bgm.isPlaying);
        Assert.Equal(1f, Bgm.time, 1);

        Audio.StopBGM();
        // After a stop the same song plays again, this time with the volume and loop flag given.
        Audio.PlayBGM("MoleSong", false, 0.5f);
        Assert.Equal(("MoleSong", 0.5f), (Last.clip.name, Last.volume));
        Assert.False(Bgm.loop);
    }

    [Fact]
    public void VolumeSettingsScaleLaterPlaysAndOverwriteWhatPlays()
    {
        Boot();
        // The setting overwrites the playing source's volume with 0.5. A later play scales its own
        // volume, so 0.5 × 0.5 = 0.25.
        Audio.SetBGMVolume(0.5f);
        Assert.Equal(0.5f, Bgm.volume);
        Audio.StopBGM();
        Audio.PlayBGM("MoleSong", true, 0.5f);
        Assert.Equal(0.25f, Last.volume);

        // A setting of 2 acts like 1 here: 0.5 × 1 gives 0.5.
        Audio.SetBGMVolume(2f);
        Audio.StopBGM();
        Audio.PlayBGM("MoleSong", true, 0.5f);
        Assert.Equal(0.5f, Last.volume);

        int id = Audio.PlaySFX("SFX_Dig", false, 0.5f);
        // The SFX setting overwrites the playing source to 0.4, and the later group play at 0.5
        // comes out at 0.5 × 0.4 = 0.2.
        Audio.SetSFXVolume(0.4f);
        Assert.Equal(0.4f, Sfx(id).volume);
        Audio.PlayRandomSFXFromGroup("Buttons", false, 0.5f);
        Assert.Equal(0.2f, Last.volume, 5);

        // The master setting also rewrites an idle source, index 9, as well as the BGM.
        Audio.SetMasterVolume(0.1f);
        Assert.Equal((0.1f, 0.1f), (Bgm.volume, Sfx(9).volume));
    }

    [Fact]
    public void TheFixedPoolGivesMinusOneWhenEverySourceIsBusy()
    {
        Boot();
        // Ten plays take sources 0 to 9 in order, which fills the pool.
        var ids = Enumerable.Range(0, 10).Select(_ => Audio.PlaySFX("SFX_Dig")).ToArray();
        Assert.Equal(Enumerable.Range(0, 10), ids);
        var dig = Clip("SFX_Dig");
        var weighted = new[] { new WeightedAudioClip { clip = dig } };
        // All four play methods give -1 when no source is free.
        Assert.Equal(new[] { -1, -1, -1, -1 }, new[] { Audio.PlaySFX("SFX_Dig"), Audio.PlayRandomSFX(new[] { "SFX_Dig" }),
            Audio.PlayRandomSFXFromGroup("Buttons"), Audio.PlayWeightedRandomSFX(weighted) });
        Assert.True(Logged("没有可用的音频源播放音效"));

        // The out-of-range ids -1 and 10 are ignored. Stopping source 3 frees it, and the next
        // play takes it.
        Audio.StopSFX(-1);
        Audio.StopSFX(10);
        Audio.StopSFX(3);
        Assert.Equal(3, Audio.PlaySFX("SFX_Dig"));

        // Within 0.1 s of its clip's end a busy source is taken again.
        Host.Run(0.45f);
        Assert.True(Sfx(0).isPlaying);
        // The lowest such source, 0, is chosen.
        Assert.Equal(0, Audio.PlaySFX("SFX_Dig"));

        Audio.StopAllSFX();
        Assert.DoesNotContain(Enumerable.Range(0, 10), i => Sfx(i).isPlaying);
    }

    [Fact]
    public void RandomGroupAndWeightedPicksSkipWhatCannotBePlayed()
    {
        Boot();
        // A null list, an empty list and unknown names all give -1, and an unknown name is logged.
        Assert.Equal(-1, Audio.PlayRandomSFX(null));
        Assert.Equal(-1, Audio.PlayRandomSFX(new string[0]));
        Assert.Equal(-1, Audio.PlayRandomSFX(new[] { "NoSuchSound" }));
        Assert.Equal(-1, Audio.PlaySFX("NoSuchSound"));
        Assert.True(Logged("音效未找到: NoSuchSound"));
        Audio.PlayRandomSFX(new[] { "SFX_Dig" });
        Assert.Equal("SFX_Dig", Last.clip.name);

        Assert.Equal(-1, Audio.PlayRandomSFXFromGroup("NoSuchGroup"));
        Audio.AddAudioGroup(new AudioGroup { groupName = "Empty", clips = new AudioClip[0] });
        Assert.Equal(-1, Audio.PlayRandomSFXFromGroup("Empty"));
        // Group clips need not be in the SFX list.
        var song = Clip("MoleSong");
        Audio.AddAudioGroup(new AudioGroup { groupName = "Songs", clips = new[] { song } });
        Assert.Equal(1, Audio.PlayRandomSFXFromGroup("Songs"));
        Assert.Same(song, Last.clip);

        var dig = Clip("SFX_Dig");
        // An empty list and a list whose only weight is 0 both give -1.
        Assert.Equal(-1, Audio.PlayWeightedRandomSFX(new WeightedAudioClip[0]));
        Assert.Equal(-1, Audio.PlayWeightedRandomSFX(new[] { new WeightedAudioClip { clip = dig, weight = 0f } }));
        for (int i = 0; i < 20; i++)
        {
            Audio.StopAllSFX();
            // Across 20 runs the null clip is passed over despite its weight of 100, and so is the
            // zero-weight song. The dig entry, left at its default weight, is picked each time.
            // StopAllSFX frees source 0 before each run.
            Assert.Equal(0, Audio.PlayWeightedRandomSFX(new[] { new WeightedAudioClip { clip = null, weight = 100f },
                new WeightedAudioClip { clip = song, weight = 0f }, new WeightedAudioClip { clip = dig } }));
            Assert.Same(dig, Last.clip);
        }
    }

    [Fact]
    public void PauseAndResumeAllSfxLeaveStoppedSourcesAlone()
    {
        Boot();
        int a = Audio.PlaySFX("SFX_Dig");
        int b = Audio.PlaySFX("SFX_Dig");
        // Source b is stopped before the pause, so ResumeAllSFX must not restart it.
        Audio.StopSFX(b);
        Host.Run(0.1f);
        Audio.PauseAllSFX();
        Host.Run(1f);
        Assert.False(Sfx(a).isPlaying);
        Audio.ResumeAllSFX();
        Assert.True(Sfx(a).isPlaying);
        Assert.False(Sfx(b).isPlaying);
        // Source a resumes at about 0.1 s; the second spent paused did not advance it.
        Assert.Equal(0.1f, Sfx(a).time, 2);
    }

    /// <summary>A script whose Awake reads the manager, laid out (and so woken) before the manager.</summary>
    private class EarlyReader : MonoBehaviour
    {
        /// <summary>
        /// Only reading Instance here makes the manager be found before its own Awake has run.
        /// </summary>
        void Awake() => _ = AudioManager.Instance;
    }

    [Fact]
    public void AManagerFoundBeforeItsAwakeStillInitializesAndPlaysTheSong()
    {
        // Boot's steps are repeated by hand so an extra scene can be registered; BuildMainMenu is
        // private, so reflection reaches it.
        Host.Reset();
        Host.Output = null;
        Host.PlayerPrefsPath = PrefsPath;
        MoleScenes.Register();
        var menu = typeof(MoleScenes).GetMethod("BuildMainMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        // The reader is created before the menu is built, so it wakes first.
        Host.AddScene("EarlyMenu", () => { new GameObject("Reader").AddComponent<EarlyReader>(); menu.Invoke(null, null); });
        Host.Boot("EarlyMenu");
        Host.Frame();
        // The song still plays at 0.8 and the pool is ready, giving source 0.
        Assert.Equal(("MoleSong", 0.8f), (Last.clip.name, Last.volume));
        Assert.Equal(0, Audio.PlaySFX("SFX_Dig"));
    }

    [Fact]
    public void OneManagerLastsAcrossScenesAndTheSongIsNotRestarted()
    {
        Boot();
        var first = Audio;
        Click("StartButton");
        // Going to the level and back loads the menu scene again; the two frames let the load
        // finish.
        GameManager.Instance.LoadMainMenu();
        Host.Frame();
        Host.Frame();
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Same(first, Audio);
        // Only one AudioManager object exists and MoleSong was played once, so the reload neither
        // duplicated the manager nor restarted the song.
        Assert.Single(Host.Objects, g => g.name == "AudioManager");
        Assert.Single(Host.SoundsPlayed, s => s.clip.name == "MoleSong");
        Assert.True(Bgm.isPlaying);
    }
}
