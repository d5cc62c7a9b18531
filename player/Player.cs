// The start: does the host's part (scene loading, the frame loop, a user's touches as typed commands).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class Player
{
    /// <summary>
    /// Maps each static field of the app's assembly to two items: the value read on the first
    /// reset, and a copy of that value's list items (empty when it is not an IList). Filled on the
    /// first call of ResetAppStatics; later calls only read from it.
    /// </summary>
    private static Dictionary<FieldInfo, object[]> sInitialStatics;
    private readonly Stopwatch mClock = Stopwatch.StartNew();
    /// <summary>
    /// The clock time, in seconds, at which the last frame started; -1 before any frame, so the
    /// first Frame never waits.
    /// </summary>
    private double mLastFrame = -1;

    /// <summary>
    /// Set by the quit command, or by Do when the app has asked to quit; Main stops reading
    /// commands once it is true.
    /// </summary>
    public bool Quit { get; private set; }

    /// <summary>A fresh start, as a new process would make it, at scene SceneSplash.</summary>
    public Player(string dataDir, string galleryDir, string language = "English")
    {
        Directory.CreateDirectory(dataDir);
        SystemLanguage systemLanguage;
        // The name must match a SystemLanguage member exactly, with the same case; any other text,
        // e.g. "english", falls back to English.
        if (!Enum.TryParse(language, out systemLanguage)) systemLanguage = SystemLanguage.English;
        Host.Init(dataDir, galleryDir, systemLanguage);
        ResetAppStatics();
        // The builder is put in place before the first LoadScene, so that it is set when the
        // splash scene is loaded.
        Host.SceneBuilder = BuildScene;
        UnityEngine.SceneManagement.SceneManager.LoadScene("SceneSplash");
        Host.ApplySceneChanges();
        // The splash scene gets a first frame here, before Main reads any command.
        Frame();
    }

    /// <summary>The app's static fields as they were before the first start (lists with their first items).</summary>
    private static void ResetAppStatics()
    {
        // True only for the first Player in the process: that call records the fields, and every
        // later call restores them.
        bool first = sInitialStatics == null;
        if (first) sInitialStatics = new Dictionary<FieldInfo, object[]>();
        foreach (Type type in typeof(App).Assembly.GetTypes())
        {
            // An open generic type has no static fields of its own to read; its constructed types
            // hold them.
            if (type.IsGenericTypeDefinition) continue;
            // Runs each type's static initialiser before its fields are read, so the recorded
            // values are the initialised ones and not defaults.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Constants have no storage and are never reset.
                if (f.IsLiteral) continue;
                object value = f.GetValue(null);
                if (first)
                {
                    IList list = value as IList;
                    object[] items = new object[list == null ? 0 : list.Count];
                    if (list != null) list.CopyTo(items, 0);
                    // E.g. a static List<string> holding "a" and "b" is stored as the list plus
                    // ["a", "b"]; a static int holding 3 is stored as 3 plus an empty array.
                    sInitialStatics[f] = new object[] { value, items };
                    continue;
                }
                // Expects every field to have been recorded on the first call.
                object[] initial = sInitialStatics[f];
                // Assignable fields get back the very object recorded first; readonly ones keep
                // theirs, so only the contents of a list in one can be restored.
                if (!f.IsInitOnly) f.SetValue(null, initial[0]);
                // Fixed size lists such as arrays are skipped, so their elements are not restored.
                // E.g. a static List<int> recorded as {1, 2} that has since gained 7 is cleared
                // and refilled to {1, 2}.
                if (initial[0] is IList initialList && !initialList.IsFixedSize)
                {
                    initialList.Clear();
                    foreach (object item in (object[])initial[1]) initialList.Add(item);
                }
            }
        }
    }

    /// <summary>What the scene files would hold: the scene's class, SceneCommon, and in a scene loaded alone PNPlatform.</summary>
    private static void BuildScene(string sceneName, GameObject root)
    {
        // The scene name is looked up as a type name in the app's assembly, e.g. "SceneRotate"
        // gives the class SceneRotate.
        Type sceneType = typeof(App).Assembly.GetType(sceneName);
        if (sceneType == null)
        {
            Host.Log("no scene class " + sceneName);
            // The root is left without components; the load itself goes on.
            return;
        }
        root.AddComponent(sceneType);
        root.AddComponent(typeof(SceneCommon));
        // Only a root that is the only one, a scene loaded alone, gets a PNPlatform; its dialog is
        // the MessageDialog under the root's Window, a path the scene must have.
        if (Host.Roots.Count == 1)
        {
            PNPlatform platform = (PNPlatform)root.AddComponent(typeof(PNPlatform));
            platform.mDialogMessage = root.transform.Find("Window").Find("MessageDialog").GetComponent<DialogMessage>();
        }
        if (sceneName == "SceneRotate")
        {
            Transform view = root.transform.Find("Window").Find("Content").Find("View");
            view.Find("Image").GetComponent<RawImage>().material = Resources.Load<Material>("SceneRotate/SceneRotate");
        }
        if (sceneName == "SceneErase")
        {
            // The script sets only the value (100), not the range: a brush range as the other brush scenes have.
            Slider radius = root.transform.Find("Window").Find("Content").Find("BottomBar").Find("RadiusBar").Find("Slider").GetComponent<Slider>();
            // Slider clamps its value when the range changes, so 100 stays inside 5..500.
            radius.minValue = 5;
            radius.maxValue = 500;
        }
    }

    public GameObject Find(string path)
    {
        // Target treats a null result as no object at that path.
        return Host.FindPath(Host.TopRoot, path);
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public string Do(string line)
    {
        StringBuilder output = new StringBuilder();
        int hash = line.IndexOf('#');
        // Everything from '#' on is dropped, e.g. "tap Window/Button # go" runs "tap
        // Window/Button".
        if (hash >= 0) line = line.Substring(0, hash);
        line = line.Trim();
        // A blank or comment-only line prints nothing: no scene line, no logs, no frame.
        if (line.Length == 0) return "";
        // Runs of spaces and tabs split the words; the whole line is kept as well, for pick and
        // type, whose last argument may hold spaces.
        string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            Run(words, line, output);
        }
        catch (Exception e)
        {
            // Any failure, such as a missing argument or an unparsable number, becomes one
            // "error:" line; frames the command has already run stay run, and the report below
            // still follows.
            output.AppendLine("error: " + e.Message);
        }
        output.AppendLine("scene: " + (Host.TopRoot == null ? "none" : Host.SceneOf(Host.TopRoot)));
        // The list is locked while it is printed and emptied, so each entry appears once.
        lock (Host.Logs)
        {
            foreach (string log in Host.Logs) output.AppendLine("log: " + log);
            Host.Logs.Clear();
        }
        // A quit the app asked for also ends Main's loop, after this output has been printed.
        if (Host.QuitRequested) Quit = true;
        return output.ToString();
    }

    private void Run(string[] words, string line, StringBuilder output)
    {
        switch (words[0])
        {
            case "pick":
                // Takes everything after the first space, so "pick my photo.png" keeps the space;
                // a relative path is made full from the current directory.
                Host.PickedFile = Path.GetFullPath(line.Substring(line.IndexOf(' ') + 1).Trim());
                break;
            case "tap":
            {
                GameObject target = Target(words[1]);
                Vector2 at = words.Length > 2 ? Point(words[2]) : Host.ScreenCenter(target);
                // Down and up come without a frame between them and are followed by one frame;
                // with no point given, the target's screen centre is used.
                Host.PointerDown(target, at, 0);
                Host.PointerUp(0);
                Frame();
                break;
            }
            case "down":
                // The pointer id defaults to 0; distinct ids let two pointers be down together.
                Host.PointerDown(Target(words[1]), Point(words[2]), Id(words, 3));
                Frame();
                break;
            case "move":
                Host.PointerMove(Point(words[1]), Id(words, 2));
                Frame();
                break;
            case "up":
                Host.PointerUp(Id(words, 1));
                Frame();
                break;
            case "drag":
            {
                Vector2 from = Point(words[2]), to = Point(words[3]);
                // E.g. from 0,0 to 100,0 with the default 10 steps moves to 10,0, 20,0 and so on
                // up to 100,0, one frame each, so the last move lands exactly on the end point; 0
                // steps sends no move at all.
                int steps = words.Length > 4 ? int.Parse(words[4]) : 10;
                Host.PointerDown(Target(words[1]), from, 0);
                Frame();
                for (int i = 1; i <= steps; i++)
                {
                    Host.PointerMove(from + (to - from) * ((float)i / steps), 0);
                    Frame();
                }
                Host.PointerUp(0);
                Frame();
                break;
            }
            case "slide":
                // Setting value fires the slider's onValueChanged as a drag would, clamped to its
                // range; '.' is the decimal point whatever the system locale.
                Component<Slider>(words[1]).value = float.Parse(words[2], CultureInfo.InvariantCulture);
                Frame();
                break;
            case "type":
            {
                // The text starts after the path word, searched from the first space on, so "type
                // Name hello  world" gives "hello  world", inner spaces kept and both ends
                // trimmed.
                int at = line.IndexOf(words[1], line.IndexOf(' ')) + words[1].Length;
                Component<InputField>(words[1]).text = line.Substring(at).Trim();
                Frame();
                break;
            }
            case "toggle":
                Component<Toggle>(words[1]).isOn = !Component<Toggle>(words[1]).isOn;
                Frame();
                break;
            case "send":
                // A method name and one optional string argument; if Host reports that nothing
                // under the top root took it, the command fails.
                if (!Host.SendToComponents(Host.TopRoot, words[1], words.Length > 2 ? words[2] : null)) throw new Exception("no method " + words[1] + " on UI");
                Frame();
                break;
            case "frames":
                // Runs up to that many frames and stops early once the app asks to quit; zero or a
                // negative count runs none.
                for (int i = int.Parse(words[1]); i > 0 && !Host.QuitRequested; i--) Frame();
                break;
            case "shot":
                Shot(words[1], words.Length > 2 ? words[2] : "Window/Content/View/Image");
                output.AppendLine("shot: " + words[1]);
                break;
            case "tree":
                Tree(Host.TopRoot, 0, output);
                break;
            case "quit":
                Quit = true;
                break;
            default:
                throw new Exception("unknown command " + words[0]);
        }
    }

    /// <summary>One frame, at least 1/60 s after the one before; a scene loaded at its end gets one more, to start.</summary>
    public void Frame()
    {
        // E.g. a last frame at 1.000 s and a clock at 1.010 s give a wait of about 0.0067 s. The
        // start is recorded after the sleep, so frames are paced from start to start.
        double wait = mLastFrame + 1.0 / 60 - mClock.Elapsed.TotalSeconds;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        mLastFrame = mClock.Elapsed.TotalSeconds;
        // When Host.Frame returns true the next frame runs at once, paced like this one; chained
        // loads repeat this, and a quit request stops it.
        if (Host.Frame() && !Host.QuitRequested) Frame();
    }

    private GameObject Target(string path)
    {
        GameObject go = Find(path);
        if (go == null) throw new Exception("no object " + path);
        // An object hidden by itself or by any parent counts as absent for input.
        if (!go.activeInHierarchy) throw new Exception(path + " is not active");
        return go;
    }

    private T Component<T>(string path) where T : class
    {
        T c = Target(path).GetComponent<T>();
        if (c == null) throw new Exception("no " + typeof(T).Name + " at " + path);
        return c;
    }

    private static Vector2 Point(string text)
    {
        // "x,y" in pixels with '.' decimals, e.g. "12.5,40" gives (12.5, 40); parts after the
        // second are ignored, and a missing y fails.
        string[] xy = text.Split(',');
        return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
    }

    private static int Id(string[] words, int index)
    {
        // A missing id means pointer 0.
        return words.Length > index ? int.Parse(words[index]) : 0;
    }

    /// <summary>Writes as PNG what the RawImage at path shows: its texture drawn through its material, at its size.</summary>
    private void Shot(string file, string path)
    {
        RawImage image = Component<RawImage>(path);
        if (image.texture == null) throw new Exception("no texture at " + path);
        Rect rect = ((RectTransform)image.transform).rect;
        // The image's size on screen, rounded, e.g. 199.6 by 300.2 gives 200 by 300; a zero or
        // negative layout size falls back to the texture's own size.
        int w = Mathf.RoundToInt(rect.width), h = Mathf.RoundToInt(rect.height);
        if (w <= 0 || h <= 0) { w = image.texture.width; h = image.texture.height; }
        RenderTexture previous = RenderTexture.active;
        RenderTexture rt = new RenderTexture(w, h, 0, RenderTextureFormat.ARGB32);
        // Blit leaves rt as the active render target, which is where ReadPixels reads from; the
        // target active before it is put back afterwards.
        Graphics.Blit(image.texture, rt, image.material);
        Texture2D result = new Texture2D(w, h, TextureFormat.RGBA32, false);
        result.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        RenderTexture.active = previous;
        string full = Path.GetFullPath(file);
        // Writing to a new folder works, because its directory is created first.
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllBytes(full, result.EncodeToPNG());
    }

    private static void Tree(GameObject go, int depth, StringBuilder output)
    {
        // An inactive object is skipped together with all of its children, so only what can be
        // visible is listed.
        if (!go.activeSelf) return;
        StringBuilder line = new StringBuilder(new string(' ', depth * 2) + go.name);
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is Text text && text.text.Length > 0) line.Append(" \"" + text.text + "\"");
            // Up to three decimals, e.g. 0.33333 prints as "0.333" and 1 as "1".
            if (c is Slider slider) line.Append(" value=" + slider.value.ToString("0.###", CultureInfo.InvariantCulture));
            if (c is Toggle toggle) line.Append(" isOn=" + toggle.isOn);
            if (c is InputField field) line.Append(" text=\"" + field.text + "\"");
            if (c is Selectable selectable && !selectable.interactable) line.Append(" (not interactable)");
        }
        output.AppendLine(line.ToString());
        for (int i = 0; i < go.transform.childCount; i++) Tree(go.transform.GetChild(i).gameObject, depth + 1, output);
    }

    public static int Main(string[] args)
    {
        string data = null, gallery = null, language = "English";
        // Arguments are read in pairs: an unknown flag is skipped together with its value, and a
        // last flag with no value is ignored.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--gallery") gallery = args[i + 1];
            else if (args[i] == "--language") language = args[i + 1];
        }
        if (data == null || gallery == null)
        {
            Console.Error.WriteLine("usage: Player --data DIR --gallery DIR [--language Chinese] < commands");
            return 2;
        }
        Player player = new Player(Path.GetFullPath(data), Path.GetFullPath(gallery), language);
        string line;
        // Reads commands until the input ends or Quit is set, and prints each command's output as
        // soon as it has run; errors in commands still end in exit code 0.
        while (!player.Quit && (line = Console.ReadLine()) != null)
        {
            Console.Write(player.Do(line));
        }
        return 0;
    }
}
