using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the example host does (its two scenes, MainMenu first) and drives it: frames, clicks,
/// keys. The engine stand-in is one process-wide player, so tests run one at a time.
/// </summary>
public static class TestGame
{
    public static readonly string PrefsPath = Path.Combine(Path.GetTempPath(), "mole-tests.prefs");

    /// <summary>A fresh player on MainMenu, with no saved preferences unless keepPrefs.</summary>
    public static void Boot(bool keepPrefs = false)
    {
        Host.Reset();
        Host.Output = null;
        if (!keepPrefs) File.Delete(PrefsPath);
        Host.PlayerPrefsPath = PrefsPath;
        MoleScenes.Register();
        Host.Boot("MainMenu");
        Host.Frame();
    }

    /// <summary>Boots, clicks Start and, unless told otherwise, reads through the level-start tutorial.</summary>
    public static void StartLevel(bool finishTutorial = true)
    {
        Boot();
        Click("StartButton");
        Host.Run(0.1f);
        if (finishTutorial)
        {
            while (GameStateManager.Instance.CurrentState == GameState.Tutorial) Click("TutorialContinueButton");
        }
    }

    public static void Click(string name)
    {
        Host.Click(Find(name));
        Host.Frame();
    }

    public static void Press(KeyCode key)
    {
        Host.KeyDown(key);
        Host.Frame();
        Host.KeyUp(key);
        Host.Frame();
    }

    public static void Hold(KeyCode key, float seconds)
    {
        Host.KeyDown(key);
        Host.Run(seconds);
        Host.KeyUp(key);
        Host.Frame();
    }

    public static GameObject Find(string name) => Host.Find(name) ?? throw new Xunit.Sdk.XunitException("no object " + name);

    public static T Find<T>(string name) => Find(name).GetComponent<T>();

    public static string Text(string name) => Find<TMPro.TMP_Text>(name)?.text ?? Find<UnityEngine.UI.Text>(name).text;

    public static bool Logged(string part) => Host.Logs.Any(l => l.Contains(part));

    /// <summary>Reads a script's private field, as the inspector shows it.</summary>
    public static T Field<T>(object target, string name)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new Xunit.Sdk.XunitException($"{target.GetType().Name} has no field {name}");
    }

    /// <summary>The screen pixel where a world point is seen by the main camera.</summary>
    public static Vector3 ScreenOf(Vector3 world) => Camera.main.WorldToScreenPoint(world);

    /// <summary>
    /// What each event of that type on the bus carries from now on, copied (the args go back to a pool after the call).
    /// The listener removes itself once this run of the player is over, so it does not outlive its test.
    /// </summary>
    public static System.Collections.Generic.List<T> Listen<T>(zFrame.Event.GameEvent type, System.Func<zFrame.Event.BaseEventArgs, T> copy)
    {
        var got = new System.Collections.Generic.List<T>();
        var run = GameStateManager.Instance;
        System.Action<zFrame.Event.BaseEventArgs> listener = null;
        listener = a => { if (run == null) zFrame.Event.EventManager.DelListener(type, listener); else got.Add(copy(a)); };
        zFrame.Event.EventManager.AddListener(type, listener);
        return got;
    }
}
