// Stand-in for the Unity engine's player loop: scenes without scene files, messages, coroutines,
// destruction, time, pointer input and the log. The player (player/) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        public const int ScreenWidth = 480, ScreenHeight = 800;

        /// <summary>Called for each scene loaded, with its new root "UI": the player adds the scene's components.</summary>
        public static Action<string, GameObject> SceneBuilder;
        public static string DataPath, GalleryPath, PickedFile;
        public static SystemLanguage Language = SystemLanguage.English;
        public static bool QuitRequested;
        public static readonly List<string> Logs = new List<string>();

        internal static readonly List<GameObject> mRoots = new List<GameObject>();
        internal static readonly Dictionary<GameObject, string> mSceneNames = new Dictionary<GameObject, string>();
        internal static readonly List<Object> mPendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> mCoroutines = new List<Coroutine>();
        internal static readonly List<Graphic> mDirtyGraphics = new List<Graphic>();
        internal static readonly List<Action> mMessages = new List<Action>();
        private static readonly List<KeyValuePair<string, bool>> mPendingLoads = new List<KeyValuePair<string, bool>>();
        private static readonly List<string> mPendingUnloads = new List<string>();
        private static readonly Dictionary<string, MethodInfo> mMethods = new Dictionary<string, MethodInfo>();
        private static readonly Stopwatch mClock = Stopwatch.StartNew();
        private static double mLastFrame;

        /// <summary>A fresh start: no scenes, no input, no textures bound; preferences read from dataPath.</summary>
        public static void Init(string dataPath, string galleryPath, SystemLanguage language)
        {
            mRoots.Clear(); mSceneNames.Clear(); mPendingDestroy.Clear(); mCoroutines.Clear();
            mDirtyGraphics.Clear(); mMessages.Clear(); mPendingLoads.Clear(); mPendingUnloads.Clear();
            Logs.Clear(); Pointers.Clear();
            DataPath = dataPath; GalleryPath = galleryPath; Language = language;
            PickedFile = null; QuitRequested = false;
            RenderTexture.active = null;
            Resources.Clear();
            PlayerPrefs.Load();
            mLastFrame = mClock.Elapsed.TotalSeconds;
        }

        public static void Log(string line) { lock (Logs) Logs.Add(line); }

        public static IReadOnlyList<GameObject> Roots { get { return mRoots; } }
        public static GameObject TopRoot { get { return mRoots.Count == 0 ? null : mRoots[mRoots.Count - 1]; } }
        public static string SceneOf(GameObject root) { return mSceneNames.TryGetValue(root, out string n) ? n : null; }

        internal static bool IsInScene(GameObject go)
        {
            Transform t = go.transform;
            while (t.parent != null) t = t.parent;
            return mRoots.Contains(t.gameObject) && !go.mDestroyed;
        }

        /// <summary>An object by its path under a root, e.g. "Window/ButtonOpen"; null when missing. Nothing is made.</summary>
        public static GameObject FindPath(GameObject root, string path)
        {
            Transform t = root.transform;
            foreach (string part in path.Split('/'))
            {
                t = t.FindChild(part);
                if (t == null) return null;
            }
            return t.gameObject;
        }

        // ---- scenes ----

        internal static void LoadScene(string name, bool additive) { mPendingLoads.Add(new KeyValuePair<string, bool>(name, additive)); }
        internal static void UnloadScene(string name) { mPendingUnloads.Add(name); }

        /// <summary>Loads and unloads what the scripts asked for; the player calls it once to start.</summary>
        public static bool ApplySceneChanges()
        {
            bool changed = mPendingUnloads.Count + mPendingLoads.Count > 0;
            foreach (string name in mPendingUnloads)
            {
                GameObject root = mRoots.Find(r => mSceneNames[r] == name);
                if (root != null) DestroyNow(root);
            }
            mPendingUnloads.Clear();
            List<KeyValuePair<string, bool>> loads = new List<KeyValuePair<string, bool>>(mPendingLoads);
            mPendingLoads.Clear();
            foreach (KeyValuePair<string, bool> load in loads)
            {
                if (!load.Value)
                {
                    foreach (GameObject old in mRoots.ToArray()) DestroyNow(old);
                    mCoroutines.Clear();
                }
                GameObject root = new GameObject("UI");
                ((RectTransform)root.transform).sizeDelta = new Vector2(ScreenWidth, ScreenHeight);
                mRoots.Add(root);
                mSceneNames[root] = load.Key;
                root.AddComponent(typeof(Canvas));
                if (SceneBuilder != null) SceneBuilder(load.Key, root);
            }
            return changed;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.mDestroyed) return;
            if (obj is GameObject go)
            {
                go.transform.SetParentKeepLayout(null);
                if (mRoots.Remove(go)) mSceneNames.Remove(go);
                MarkDestroyed(go);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                c.gameObject.mComponents.Remove(c);
                c.mDestroyed = true;
            }
            else
            {
                obj.mDestroyed = true;
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.mDestroyed = true;
            foreach (Component c in go.mComponents) c.mDestroyed = true;
            foreach (Transform child in go.transform.mChildren) MarkDestroyed(child.gameObject);
        }

        // ---- messages ----

        /// <summary>Calls a message (private ones too, the most derived) if the component has it; an exception is logged.</summary>
        public static object Send(object target, string method, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), method, args.Length);
            if (m == null) return null;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] converted = new object[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    // A string sent to a non-string parameter is converted with the invariant
                    // culture, so "0.5" reaches a float as 0.5; Unity's SendMessage does not
                    // convert arguments.
                    converted[i] = args[i] is string s && ps[i].ParameterType != typeof(string)
                        ? Convert.ChangeType(s, ps[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture) : args[i];
                }
                return m.Invoke(target, converted);
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        internal static MethodInfo FindMethod(Type type, string method, int argCount)
        {
            string key = type.FullName + ":" + method + ":" + argCount;
            if (mMethods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == method && m.GetParameters().Length == argCount) { found = m; break; }
                }
            }
            mMethods[key] = found;
            return found;
        }

        public static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Log(e.GetType().Name + ": " + e.Message + " " + FirstFrame(e));
        }

        private static string FirstFrame(Exception e)
        {
            string trace = e.StackTrace ?? "";
            int end = trace.IndexOf('\n');
            return (end < 0 ? trace : trace.Substring(0, end)).Trim();
        }

        /// <summary>Sends a message to every component of a root that has it, as UnitySendMessage does.</summary>
        public static void SendMessage(string objectName, string method, string arg)
        {
            mMessages.Add(() =>
            {
                GameObject go = GameObject.Find(objectName);
                if (go == null) Log("SendMessage: no object " + objectName);
                else SendToComponents(go, method, arg);
            });
        }

        /// <summary>Calls a method with no argument or one string (converted to its parameter's type) on each component that has it; false when none has.</summary>
        public static bool SendToComponents(GameObject go, string method, string arg)
        {
            bool found = false;
            foreach (Component c in go.mComponents.ToArray())
            {
                if (FindMethod(c.GetType(), method, arg == null ? 0 : 1) == null) continue;
                found = true;
                if (arg == null) Send(c, method); else Send(c, method, arg);
            }
            return found;
        }

        internal static void SendDimensionsChanged(RectTransform rt)
        {
            foreach (Component c in rt.gameObject.mComponents.ToArray()) Send(c, "OnRectTransformDimensionsChange");
            foreach (Transform child in rt.mChildren.ToArray()) SendDimensionsChanged((RectTransform)child);
        }

        // ---- the frame ----

        /// <summary>One frame: messages from the phone, Start, Update, coroutines, the canvas, then destruction and scene changes (true when a scene changed).</summary>
        public static bool Frame()
        {
            double now = mClock.Elapsed.TotalSeconds;
            Time.mDeltaTime = (float)Math.Min(now - mLastFrame, 1.0 / 3.0);
            mLastFrame = now;

            List<Action> messages = new List<Action>(mMessages);
            mMessages.Clear();
            foreach (Action message in messages) message();

            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in ActiveBehaviours())
                {
                    if (mb.mStarted || mb.mDestroyed) continue;
                    mb.mStarted = true;
                    any = true;
                    Send(mb, "Start");
                }
                if (!any) break;
            }
            foreach (MonoBehaviour mb in ActiveBehaviours())
            {
                if (mb.mStarted && !mb.mDestroyed && mb.gameObject.activeInHierarchy) Send(mb, "Update");
            }
            foreach (Coroutine co in mCoroutines.ToArray())
            {
                if (co.mOwner.mDestroyed) { mCoroutines.Remove(co); continue; }
                // A coroutine of an inactive object is kept and resumes once the object is active
                // again, whereas Unity stops the coroutines of a deactivated object.
                if (co.mOwner.gameObject.activeInHierarchy && !Step(co)) mCoroutines.Remove(co);
            }
            foreach (Graphic g in mDirtyGraphics.ToArray())
            {
                if (!g.mDestroyed && g.gameObject.activeInHierarchy) { mDirtyGraphics.Remove(g); g.Rebuild(); }
            }

            List<Object> destroy = new List<Object>(mPendingDestroy);
            mPendingDestroy.Clear();
            foreach (Object obj in destroy) DestroyNow(obj);
            return ApplySceneChanges();
        }

        /// <summary>Runs a coroutine to its next yield; false once it has ended.</summary>
        internal static bool Step(Coroutine co)
        {
            // Only a CustomYieldInstruction holds the routine back; any other yielded value, an
            // IEnumerator included, resumes it next frame, whereas Unity runs a yielded
            // IEnumerator to its end first.
            if (co.mRoutine.Current is CustomYieldInstruction wait && wait.keepWaiting) return true;
            try
            {
                return co.mRoutine.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e);
                return false;
            }
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject root in mRoots.ToArray()) Collect(root, list);
            return list;
        }

        private static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            if (!go.activeSelf || go.mDestroyed) return;
            foreach (Component c in go.mComponents) if (c is MonoBehaviour mb) list.Add(mb);
            foreach (Transform child in go.transform.mChildren.ToArray()) Collect(child.gameObject, list);
        }

        // ---- pointer input, as Unity's EventSystem delivers it ----

        private class Pointer
        {
            public PointerEventData data;
            public GameObject press, click, drag;
        }

        private static readonly Dictionary<int, Pointer> Pointers = new Dictionary<int, Pointer>();
        private static readonly Dictionary<int, KeyValuePair<GameObject, double>> mLastClicks = new Dictionary<int, KeyValuePair<GameObject, double>>();
        internal static Vector2 mMousePosition;
        internal static bool mMouseDown;

        public static void PointerDown(GameObject target, Vector2 position, int id)
        {
            PointerEventData data = new PointerEventData { pointerId = id, position = position, pressPosition = position };
            Pointer p = new Pointer { data = data };
            Pointers[id] = p;
            if (id == 0) { mMousePosition = position; mMouseDown = true; }
            // Enter is sent at the press because there is no hover here, and no exit is ever sent;
            // Unity sends enter when the pointer moves over the object.
            Execute<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
            p.press = Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            p.click = Handler<IPointerClickHandler>(target);
            if (p.press == null) p.press = p.click;
            p.drag = Handler<IDragHandler>(target);
        }

        public static void PointerMove(Vector2 position, int id)
        {
            if (!Pointers.TryGetValue(id, out Pointer p)) return;
            PointerEventData data = p.data;
            data.delta = position - data.position;
            data.position = position;
            if (id == 0) mMousePosition = position;
            if (p.drag == null) return;
            if (!data.dragging && Vector2.Distance(data.pressPosition, position) > EventSystem.DragThreshold)
            {
                Execute<IBeginDragHandler>(p.drag, h => h.OnBeginDrag(data));
                data.dragging = true;
            }
            if (data.dragging)
            {
                if (p.press != p.drag)
                {
                    Execute<IPointerUpHandler>(p.press, h => h.OnPointerUp(data));
                    p.press = null;
                    p.click = null;
                }
                Execute<IDragHandler>(p.drag, h => h.OnDrag(data));
            }
        }

        public static void PointerUp(int id)
        {
            if (!Pointers.TryGetValue(id, out Pointer p)) return;
            Pointers.Remove(id);
            PointerEventData data = p.data;
            data.delta = Vector2.zero;
            if (id == 0) mMouseDown = false;
            if (p.press != null) Execute<IPointerUpHandler>(p.press, h => h.OnPointerUp(data));
            if (p.click != null && p.click == p.press && !p.click.mDestroyed
                && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)p.click.transform, data.position))
            {
                double now = mClock.Elapsed.TotalSeconds;
                // The count stops at 2: a second click on the same object within 0.3 s gives 2 and
                // stores -1 as its time, so a third quick click gives 1 again, while Unity's count
                // keeps rising to 3 and more.
                data.clickCount = mLastClicks.TryGetValue(id, out var last) && last.Key == p.click && now - last.Value < 0.3 ? 2 : 1;
                mLastClicks[id] = new KeyValuePair<GameObject, double>(p.click, data.clickCount == 2 ? -1 : now);
                Execute<IPointerClickHandler>(p.click, h => h.OnPointerClick(data));
            }
            if (data.dragging && p.drag != null) Execute<IEndDragHandler>(p.drag, h => h.OnEndDrag(data));
            data.dragging = false;
        }

        /// <summary>The centre of an object on the screen.</summary>
        public static Vector2 ScreenCenter(GameObject go)
        {
            RectTransform rt = (RectTransform)go.transform;
            return rt.LocalToScreen().MultiplyPoint(rt.rect.center);
        }

        private static GameObject Handler<T>(GameObject target) where T : class
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                foreach (Component c in t.gameObject.mComponents) if (c is T) return t.gameObject;
            }
            return null;
        }

        private static GameObject Execute<T>(GameObject target, Action<T> call) where T : class
        {
            GameObject go = Handler<T>(target);
            if (go == null || !go.activeInHierarchy) return go;
            foreach (Component c in go.mComponents.ToArray())
            {
                if (c is T handler)
                {
                    try { call(handler); }
                    catch (Exception e) { LogException(e); }
                }
            }
            return go;
        }
    }

    public static class Time
    {
        internal static float mDeltaTime;
        public static float deltaTime { get { return mDeltaTime; } }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Host.mMousePosition; } }
        /// <summary>
        /// Only button 0 is ever down, and only while pointer 0 is pressed, whereas Unity reads
        /// each mouse button.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && Host.mMouseDown; }
    }

    public static class Screen
    {
        /// <summary>
        /// Always 480 here, while Unity gives the current screen width in pixels.
        /// </summary>
        public static int width { get { return Host.ScreenWidth; } }
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, Android = 11 }

    public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40 }

    public static class Application
    {
        /// <summary>
        /// Always Android here whatever the machine, while Unity reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return Host.Language; } }
        public static string persistentDataPath { get { return Host.DataPath; } }
        public static void Quit()
        {
            // Only flags the request and logs it, whereas Unity's Application.Quit closes the
            // player.
            Host.QuitRequested = true;
            Host.Log("Application.Quit");
        }
    }

    /// <summary>Kept in a file under persistentDataPath, written at each change.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> mInts = new Dictionary<string, int>();
        private static string File { get { return Path.Combine(Host.DataPath, "PlayerPrefs.txt"); } }

        internal static void Load()
        {
            mInts.Clear();
            if (!System.IO.File.Exists(File)) return;
            foreach (string line in System.IO.File.ReadAllLines(File))
            {
                int eq = line.LastIndexOf('=');
                // The last '=' splits a line, so a key may contain '='. Only int values are kept
                // here, where Unity also stores floats and strings.
                if (eq > 0) mInts[line.Substring(0, eq)] = int.Parse(line.Substring(eq + 1));
            }
        }

        public static int GetInt(string key, int defaultValue) { return mInts.TryGetValue(key, out int v) ? v : defaultValue; }

        public static void SetInt(string key, int value)
        {
            mInts[key] = value;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> kv in mInts) lines.Add(kv.Key + "=" + kv.Value);
            // The file is rewritten at every SetInt, whereas Unity keeps changes in memory until
            // PlayerPrefs.Save or quit.
            System.IO.File.WriteAllLines(File, lines);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Logged as one line with only the first stack frame, into Host.Logs rather than Unity's
        /// console.
        /// </summary>
        public static void LogException(Exception exception) { Host.LogException(exception); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>Loads take effect at the end of the frame: a single load replaces every root, an additive one puts a root on top.</summary>
    public class SceneManager
    {
        public static void LoadScene(string sceneName) { Host.LoadScene(sceneName, false); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Host.LoadScene(sceneName, mode == LoadSceneMode.Additive); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation();
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Host.UnloadScene(sceneName);
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine.Rendering
{
    // Imported by two scripts; nothing in it is used.
    public enum ShadowCastingMode { Off = 0 }
}
