// The start: does Unity's part for the game's scripts. It registers the scenes, loads scene 0 and reads
// commands from standard input, one a line (README): frames, click, press, over, release, swipe, key,
// tree and quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main()
    {
        Start(Console.Out);
        string line;
        while (!Application.isQuitting && (line = Console.ReadLine()) != null) Console.Write(Command(line));
        if (!Application.isQuitting) Application.Quit();
        return 0;
    }

    /// <summary>Registers the scenes and loads scene 0, as Unity does when the game opens.</summary>
    public static void Start(TextWriter log)
    {
        Application.logMessageReceived += (text, stack, type) => log.WriteLine(type == LogType.Log ? text : type + ": " + text);
        // Unity loads the game's scripts before the first scene.
        System.Reflection.Assembly.Load("Game");
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadNow(0);
    }

    /// <summary>Runs one typed command and returns what it prints.</summary>
    public static string Command(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        try
        {
            switch (words[0])
            {
                case "frames": Frames(int.Parse(words[1])); return "frame " + Time.frameCount + "\n";
                case "click": return Click(Find(words[1]));
                case "press": Pointer.Press(Find(words[1])); Frames(1); return "";
                case "over": Pointer.MoveOver(Find(words[1])); Frames(1); return "";
                case "release": Pointer.Release(); Frames(1); return "";
                case "swipe":
                    Pointer.Press(Find(words[1])); Frames(1);
                    Pointer.MoveOver(Find(words[2])); Frames(1);
                    Pointer.Release(); Frames(1);
                    return "";
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                    Input.PressKey(key); Input.ReleaseKey(key); Frames(2);
                    return "";
                case "tree": return Tree(words.Length > 1 ? Find(words[1]) : null);
                case "quit": Application.Quit(); return "";
                default: return "unknown command: " + line + "\n";
            }
        }
        catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
        {
            return "error: " + e.Message + "\n";
        }
    }

    public static void Frames(int count) { for (int i = 0; i < count && !Application.isQuitting; i++) Runtime.Frame(); }

    /// <summary>The active object at a path of names from a root ("Hud/TopPanel/Button").</summary>
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        foreach (GameObject root in Named(Runtime.Roots(), parts[0]))
        {
            // Of children with the same name (clones of one template), the first active one, or the one #n names.
            Transform t = root.transform;
            foreach (string part in parts.Skip(1))
                t = t == null ? null : Named(t.Cast<Transform>().Select(c => c.gameObject), part).Select(o => o.transform).FirstOrDefault();
            if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
        }
        throw new ArgumentException("no active object at " + path);
    }

    /// <summary>The active objects of a name; "Name#2" is the second of them only, as tree lists them.</summary>
    static IEnumerable<GameObject> Named(IEnumerable<GameObject> objects, string part)
    {
        string[] name = part.Split('#');
        var named = objects.Where(o => o.name == name[0] && o.activeInHierarchy);
        return name.Length > 1 ? named.Skip(int.Parse(name[1]) - 1).Take(1) : named;
    }

    static string Click(GameObject target)
    {
        Button button = target.GetComponent<Button>();
        if (button != null) { button.Press(); Frames(1); return ""; }
        Pointer.Press(target); Frames(1);
        Pointer.Release(); Frames(1);
        return "";
    }

    /// <summary>
    /// The screen: the active objects with their components, the contents of their texts, and the
    /// world position of what is drawn in the world.
    /// </summary>
    public static string Tree(GameObject from)
    {
        var sb = new StringBuilder();
        foreach (GameObject root in from != null ? new[] { from } : Runtime.Roots().ToArray()) Tree(root, 0, sb);
        return sb.ToString();
    }

    static void Tree(GameObject go, int depth, StringBuilder sb)
    {
        if (!go.activeInHierarchy) return;
        sb.Append(' ', depth * 2).Append(go.name);
        var names = go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToArray();
        if (names.Length > 0) sb.Append(" [").Append(string.Join(", ", names)).Append(']');
        Text text = go.GetComponent<Text>();
        if (text != null) sb.Append(" \"").Append(text.text).Append('"');
        TextMesh mesh = go.GetComponent<TextMesh>();
        if (mesh != null) sb.Append(" \"").Append(mesh.text).Append('"');
        // What is drawn in the world shows where it is, and its size when not its own (a hint pulses).
        if (go.GetComponent<Renderer>() != null) sb.Append(" @").Append(go.transform.position);
        // So does an image in a board's overlay (a tutorial's hand or mask).
        if (go.GetComponent<Image>() != null && go.GetComponentInParent<Tutorial>() != null) sb.Append(" @").Append(go.transform.position);
        if (go.GetComponent<Renderer>() != null && go.transform.localScale != Vector3.one) sb.Append(" x").Append(go.transform.localScale);
        // It shows the textures its materials show, too (a level point's icon).
        if (go.GetComponent<Renderer>() != null)
            foreach (Material m in go.GetComponent<Renderer>().sharedMaterials) if (m != null && m.mainTexture != null) sb.Append(" texture ").Append(m.mainTexture.name);
        // A legacy animation shows the clip it plays.
        Animation animation = go.GetComponent<Animation>();
        if (animation != null) foreach (AnimationClip clip in animation.clips) if (animation.IsPlaying(clip.name)) sb.Append(" playing ").Append(clip.name);
        // A camera shows where it looks from, to the hundredth (a shake moves it a little).
        if (go.GetComponent<Camera>() != null) sb.Append(" @").Append(go.transform.position.ToString("F2"));
        // A bar shows how full it is.
        Scrollbar bar = go.GetComponent<Scrollbar>();
        if (bar != null) sb.Append(" size ").Append(bar.size.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
        sb.Append('\n');
        foreach (Transform child in go.transform) Tree(child.gameObject, depth + 1, sb);
    }
}
