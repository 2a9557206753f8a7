using System;
using System.Globalization;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: plays the Unity player's part. Loads MainMenu, then runs frames at a fixed step while it reads
/// one command a line from standard input, until "quit", the end of input, or Application.Quit.
/// </summary>
public static class Program
{
    public static int Main()
    {
        MoleScenes.Register();
        Host.Boot("MainMenu");
        Host.Frame();
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            try
            {
                Run(words);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine($"? {line}: {e.Message}");
            }
        }
        PlayerPrefs.Save();
        Console.WriteLine("bye");
        return 0;
    }

    private static void Run(string[] w)
    {
        switch (w[0])
        {
            case "wait": Host.Run(Number(w[1])); break;
            case "press": Host.KeyDown(Key(w[1])); Host.Frame(); Host.KeyUp(Key(w[1])); Host.Frame(); break;
            case "hold": Host.KeyDown(Key(w[1])); Host.Run(Number(w[2])); Host.KeyUp(Key(w[1])); Host.Frame(); break;
            case "down": Host.KeyDown(Key(w[1])); Host.Frame(); break;
            case "up": Host.KeyUp(Key(w[1])); Host.Frame(); break;
            case "mouse": Host.MouseMove(Number(w[1]), Number(w[2])); break;
            case "button": Host.MouseButton(int.Parse(w[1]), w[2] == "down"); Host.Frame(); break;
            case "scroll": Host.Scroll(Number(w[1])); Host.Frame(); break;
            case "hover": Host.Hover(UIObject(w[1])); Host.Frame(); break;
            case "click": Host.Click(UIObject(w[1])); Host.Frame(); break;
            case "show": Show(); break;
            default: Console.WriteLine($"? unknown command {w[0]}"); break;
        }
    }

    /// <summary>Active, and not under a CanvasGroup faded to nothing (a hidden prompt).</summary>
    private static bool Visible(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha <= 0f) return false;
        }
        return go.activeInHierarchy;
    }

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static KeyCode Key(string s) => (KeyCode)Enum.Parse(typeof(KeyCode), s, true);

    private static GameObject UIObject(string name) => Host.Find(name) ?? throw new ArgumentException("no object named " + name);

    /// <summary>Prints what the screen would show: texts, sliders, fills, the active panels and where things are.</summary>
    public static void Show()
    {
        Console.WriteLine($"scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}, state {(GameStateManager.Instance != null ? GameStateManager.Instance.CurrentState.ToString() : "-")}, time scale {Time.timeScale}");
        foreach (var go in Host.Objects.Where(Visible))
        {
            if (go.GetComponent<TMP_Text>() is TMP_Text tmp && tmp.text.Length > 0) Console.WriteLine($"  text   {go.name}: {tmp.text}");
            if (go.GetComponent<Text>() is Text text && text.text.Length > 0) Console.WriteLine($"  text   {go.name}: {text.text}");
            if (go.GetComponent<Slider>() is Slider slider) Console.WriteLine($"  slider {go.name}: {slider.value:F2}");
            if (go.GetComponent<Image>() is Image image && go.GetComponent<Button>() == null) Console.WriteLine($"  fill   {go.name}: {image.fillAmount:F2}");
            if (go.name.EndsWith("Panel")) Console.WriteLine($"  panel  {go.name}");
            if (go.transform.parent == null && !(go.transform is RectTransform)) Console.WriteLine($"  at     {go.name}: {go.transform.position}");
        }
    }
}
