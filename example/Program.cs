using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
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
        // Scenes must be registered before Boot loads MainMenu. The first Frame runs Start on the
        // menu's scripts before any command is read.
        MoleScenes.Register();
        Host.Boot("MainMenu");
        Host.Frame();
        string line;
        // QuitRequested is checked before reading, so a command that calls Application.Quit ends
        // the loop without reading another line.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Runs of spaces collapse, and blank lines are skipped.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            try
            {
                Run(words);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is TargetInvocationException)
            {
                Console.WriteLine($"? {line}: {(e.InnerException ?? e).Message}");
            }
        }
        // Runs on every way out of the loop: quit, end of input, or Application.Quit.
        PlayerPrefs.Save();
        Console.WriteLine("bye");
        return 0;
    }

    private static void Run(string[] w)
    {
        switch (w[0])
        {
            case "wait": Host.Run(Number(w[1])); break;
            // Down and up fall in separate frames, so GetKeyDown and GetKeyUp are each seen once.
            case "press": Host.KeyDown(Key(w[1])); Host.Frame(); Host.KeyUp(Key(w[1])); Host.Frame(); break;
            case "hold": Host.KeyDown(Key(w[1])); Host.Run(Number(w[2])); Host.KeyUp(Key(w[1])); Host.Frame(); break;
            case "down": Host.KeyDown(Key(w[1])); Host.Frame(); break;
            case "up": Host.KeyUp(Key(w[1])); Host.Frame(); break;
            // Moves the mouse without running a frame.
            case "mouse": Host.MouseMove(Number(w[1]), Number(w[2])); break;
            // Any word other than "down" releases the button.
            case "button": Host.MouseButton(int.Parse(w[1]), w[2] == "down"); Host.Frame(); break;
            case "scroll": Host.Scroll(Number(w[1])); Host.Frame(); break;
            case "hover": Host.Hover(UIObject(w[1])); Host.Frame(); break;
            case "click": Host.Click(UIObject(w[1])); Host.Frame(); break;
            case "call": Call(w[1], w[2], w.Skip(3).ToArray()); Host.Frame(); break;
            case "show": Show(); break;
            default: Console.WriteLine($"? unknown command {w[0]}"); break;
        }
    }

    /// <summary>Active, and not under a CanvasGroup faded to nothing (a hidden prompt).</summary>
    private static bool Visible(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            // A CanvasGroup at alpha 0 on any ancestor hides the object, even though it stays
            // active.
            if (t.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha <= 0f) return false;
        }
        return go.activeInHierarchy;
    }

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static KeyCode Key(string s) => (KeyCode)Enum.Parse(typeof(KeyCode), s, true);

    private static GameObject UIObject(string name) => Host.Find(name) ?? throw new ArgumentException("no object named " + name);

    /// <summary>
    /// Calls a script's public method as a scene's UnityEvent or another script would: on a script of the object of
    /// that name, else on the first live script of that class; the first method of that name that takes the arguments.
    /// </summary>
    private static void Call(string target, string method, string[] args)
    {
        // An object name wins over a class name. By class, only the first live script is used.
        var scripts = Host.Find(target) is GameObject go
            ? go.GetComponents<MonoBehaviour>()
            : Host.Objects.SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(s => s.GetType().Name == target).Take(1).ToArray();
        if (scripts.Length == 0) throw new ArgumentException("no object or script named " + target);
        var methods = scripts.SelectMany(s => s.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => m.Name == method && !m.ContainsGenericParameters).Select(m => (script: s, method: m))).ToList();
        if (methods.Count == 0) throw new ArgumentException($"no method {method} on {target}");
        // Overloads are tried in reflection order, and the first one whose parameters fit is
        // invoked.
        foreach (var (script, m) in methods)
        {
            object[] values = Arguments(m.GetParameters(), args);
            if (values == null) continue;
            object result = m.Invoke(script, values);
            // A void method prints nothing; a null result prints "= " with nothing after it.
            if (m.ReturnType != typeof(void)) Console.WriteLine($"= {result}");
            return;
        }
        throw new ArgumentException($"{method} takes no arguments like \"{string.Join(' ', args)}\"");
    }

    /// <summary>The arguments converted to the parameters' types, defaults for those left out; null if they do not fit.</summary>
    private static object[] Arguments(ParameterInfo[] parameters, string[] args)
    {
        // For (int a, float b = 1), "3" gives [3, 1f], while "3 2 5" gives null because there are
        // too many arguments.
        if (args.Length > parameters.Length || parameters.Skip(args.Length).Any(p => !p.HasDefaultValue)) return null;
        var values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            if (i >= args.Length) values[i] = parameters[i].DefaultValue;
            else if (type == typeof(string)) values[i] = args[i];
            else if (type == typeof(int) && int.TryParse(args[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)) values[i] = n;
            else if (type == typeof(float) && float.TryParse(args[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) values[i] = f;
            else if (type == typeof(bool) && bool.TryParse(args[i], out bool b)) values[i] = b;
            else if (type.IsEnum && Enum.IsDefined(type, args[i])) values[i] = Enum.Parse(type, args[i]);
            else if (type == typeof(Vector2) && args[i].Split(',') is string[] xy && xy.Length == 2) values[i] = new Vector2(Number(xy[0]), Number(xy[1]));
            else return null;
        }
        return values;
    }

    /// <summary>
    /// Prints what the screen would show: texts, sliders, fills, the active panels and where things are and how they
    /// are turned; then, of the active objects, what their animators play, the sounds playing, the meshes and the buttons.
    /// </summary>
    public static void Show()
    {
        Console.WriteLine($"scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}, state {(GameStateManager.Instance != null ? GameStateManager.Instance.CurrentState.ToString() : "-")}, time scale {Time.timeScale}");
        foreach (var go in Host.Objects.Where(Visible))
        {
            if (go.GetComponent<TMP_Text>() is TMP_Text tmp && tmp.text.Length > 0) Console.WriteLine($"  text   {go.name}: {tmp.text}");
            if (go.GetComponent<Text>() is Text text && text.text.Length > 0) Console.WriteLine($"  text   {go.name}: {text.text}");
            if (go.GetComponent<Slider>() is Slider slider) Console.WriteLine($"  slider {go.name}: {slider.value:F2}");
            // A button's Image is reported in the second loop instead.
            if (go.GetComponent<Image>() is Image image && go.GetComponent<Button>() == null) Console.WriteLine($"  fill   {go.name}: {image.fillAmount:F2}");
            if (go.name.EndsWith("Panel")) Console.WriteLine($"  panel  {go.name}");
            // Only root objects that are not UI print their position.
            if (go.transform.parent == null && !(go.transform is RectTransform)) Console.WriteLine($"  at     {go.name}: {go.transform.position}, rotation {go.transform.eulerAngles}");
        }
        // This loop checks activeInHierarchy only, so objects hidden by a CanvasGroup are still
        // listed.
        foreach (var go in Host.Objects.Where(g => g.activeInHierarchy))
        {
            if (go.GetComponent<Animator>() is Animator animator && Host.CurrentState(animator) != null) Console.WriteLine($"  anim   {go.name}: {Host.CurrentState(animator)}");
            foreach (var source in go.GetComponents<AudioSource>().Where(s => s.isPlaying || Host.IsPaused(s)))
            {
                Console.WriteLine($"  sound  {go.name}: {source.clip.name}, volume {source.volume:F2}{(source.loop ? ", loop" : "")}{(Host.IsPaused(source) ? ", paused" : "")}");
            }
            Mesh mesh = go.GetComponent<MeshFilter>() is MeshFilter filter ? filter.sharedMesh : go.GetComponent<SkinnedMeshRenderer>()?.sharedMesh;
            if (mesh != null && mesh.vertices.Length > 0) Console.WriteLine($"  mesh   {go.name}: {mesh.vertices.Length} vertices, {mesh.colors.Length} colours");
            if (go.GetComponent<Button>() != null && go.GetComponent<Image>() is Image look)
            {
                Console.WriteLine($"  button {go.name}: scale {go.transform.localScale.x:F2}, colour ({look.color.r:F2}, {look.color.g:F2}, {look.color.b:F2}, {look.color.a:F2})");
            }
        }
    }
}
