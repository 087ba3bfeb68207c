// The typed commands of the start program (the player's hands on keyboard, mouse and UI), also used by the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Host
{
    /// <summary>
    /// Keeps the state that lasts between typed lines. Quit ends Program's read loop, and aimAt
    /// holds the camera's target. Run parses one line and advances the engine by frames.
    /// </summary>
    public class Shell
    {
        public bool Quit;
        /// <summary>
        /// Set by Aim and cleared by a two-word "Mouse" axis command. While it holds a value,
        /// KeepAim points Camera.main at it before each update.
        /// </summary>
        Vector3? aimAt;

        /// <summary>Registers the scenes, loads build index 0 and runs its first frame.</summary>
        public static Shell Start()
        {
            // Order matters: the engine and the network server are reset and reHost is cleared
            // before Scenes.Register, which also drops the cached prefabs. Only then is build
            // index 0 loaded and one frame run.
            Engine.Reset();
            UnityEngine.Networking.NetworkServer.Reset();
            hostReset.reHost = false;   // a fresh start of the game
            Scenes.Register();
            SceneManager.LoadNow(0);
            Engine.Frame();
            var shell = new Shell();
            // KeepAim is hooked after the first frame, so it does not run during that frame.
            Engine.BeforeUpdate += shell.KeepAim;
            return shell;
        }

        /// <summary>The player keeps the crosshair on the aimed point until the mouse moves.</summary>
        void KeepAim()
        {
            Camera cam = Camera.main;
            if (aimAt.HasValue && cam != null) cam.transform.LookAt(aimAt.Value);
        }

        public string Run(string line)
        {
            // A null separator splits on any whitespace, and empty entries are dropped. For
            // example, "  hold  w 5 " becomes ["hold", "w", "5"].
            string[] a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # give an empty result, and Program prints
            // nothing for those.
            if (a.Length == 0 || a[0].StartsWith("#")) return "";
            try
            {
                switch (a[0])
                {
                    case "scene":
                        // A numeric argument loads by build index, and anything else loads by
                        // scene name. "scene 4" and "scene sandbox" reach the same registered
                        // scene.
                        if (int.TryParse(a[1], out int index)) SceneManager.LoadNow(index); else SceneManager.LoadNow(a[1]);
                        Engine.Frame();
                        return "scene " + SceneManager.GetActiveScene().name;
                    case "frames": Engine.Frames(int.Parse(a[1])); return "";
                    // The key press is followed by exactly one frame.
                    case "press": Input.Press(a[1]); Engine.Frame(); return "";
                    case "hold":
                        // Every word between the command and the last word is a key, and the last
                        // word is the frame count. "hold w shift 30" holds w and shift for 30
                        // frames, releases both, and runs one more frame so the release is seen.
                        var keys = a.Skip(1).Take(a.Length - 2).ToArray();
                        foreach (var k in keys) Input.Hold(k, true);
                        Engine.Frames(int.Parse(a[a.Length - 1]));
                        foreach (var k in keys) Input.Hold(k, false);
                        Engine.Frame();
                        return "";
                    case "axis":
                        // Mouse axes take a two-word name: "axis Mouse X 0.5" sets "Mouse X".
                        // Setting one clears aimAt so KeepAim stops overriding the turn. Other
                        // axes take a one-word name.
                        if (a[1].StartsWith("Mouse") && a.Length == 4) { aimAt = null; Input.SetAxis(a[1] + " " + a[2], F(a[3])); }
                        else Input.SetAxis(a[1], F(a[2]));
                        return "";
                    case "aim": return Aim(new Vector3(F(a[1]), F(a[2]), F(a[3])));
                    // The target must exist and be active in the hierarchy. If UiDriver reports
                    // false, a message is returned and no frame is run.
                    case "click": return UiDriver.Click(Need(Rest(line, 1), true)) ? Step() : "nothing to click at " + Rest(line, 1);
                    case "rclick": return UiDriver.RightClick(Need(Rest(line, 1), true)) ? Step() : "nothing to right-click at " + Rest(line, 1);
                    case "hover": return UiDriver.Hover(Need(Rest(line, 1), true), true) ? Step() : "nothing to hover at " + Rest(line, 1);
                    case "serve": return LobbyScene.Serve(a.Length > 1 && a[1] == "public");
                    case "join": return LobbyScene.Join(a[1], a.Length > 2 ? a[2] : null);
                    case "advertise": ServerList.ServerListService.Register(a[1], a[2], 0); return "";
                    case "say": return LobbyScene.Say(a[1], Rest(line, 2));
                    // Lead takes the longest leading run of words that names an object, so paths
                    // may contain spaces, and the text follows those n words. For example, in
                    // "type Canvas/Name Field Bob", if "Canvas/Name Field" exists then n is 2 and
                    // the text is "Bob".
                    case "type": { string p = Lead(line, out int n); return UiDriver.Type(Need(p, true), Rest(line, n + 1)) ? Step() : "no input field at " + p; }
                    case "choose": { string p = Lead(line, out int n); return UiDriver.Choose(Need(p, true), int.Parse(a[n + 1])) ? Step() : "no dropdown at " + p; }
                    // Form: call PATH COMPONENT METHOD ARGS..., where the words after the method
                    // become its arguments.
                    case "call": { string p = Lead(line, out int n); return Call(Need(p, false), a[n + 1], a[n + 2], a.Skip(n + 3).ToArray()); }
                    case "print": return Rest(line, 1) + ": " + UiDriver.Describe(Need(Rest(line, 1), false));
                    case "list": return List();
                    case "quit": Quit = true; return "";
                    default: return "unknown command " + a[0];
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                return "error: " + e.Message;
            }
        }

        static string Step() { Engine.Frame(); return ""; }
        /// <summary>
        /// Invariant culture, so "0.5" parses the same under every locale.
        /// </summary>
        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
        static string Rest(string line, int skip)
        {
            string s = line.Trim();
            // Drops `skip` leading words and keeps the remainder's inner spacing. If too few words
            // remain, IndexOfAny returns -1, Substring throws, and Run reports the error.
            for (int i = 0; i < skip; i++) s = s.Substring(s.IndexOfAny(new[] { ' ', '\t' })).TrimStart();
            return s;
        }
        /// <summary>The path at the start of the line after the command: its longest leading words that name an object (names with spaces).</summary>
        static string Lead(string line, out int words)
        {
            string[] w = Rest(line, 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Tries all the words first, then one fewer each time. It stops at one word even when
            // nothing matches, so Need then reports the missing object.
            for (words = w.Length; words > 1 && Find(string.Join(" ", w.Take(words))) == null; words--) { }
            return string.Join(" ", w.Take(words));
        }

        /// <summary>
        /// The object at a hierarchy path such as "Canvas/Menu/Save" (inactive objects too). A step may
        /// also name a child by the text it shows, as a player reads a button's label; "NAME#N" is the Nth of that name.
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            // The first step may be NAME#N to pick the Nth root of that name. `seen` counts only
            // roots whose name matches.
            int nth = Nth(ref parts[0]), seen = 0;
            foreach (var root in Engine.Roots())
                if (root.name == parts[0] && (nth == 0 || ++seen == nth))
                {
                    Transform t = root.transform;
                    for (int i = 1; i < parts.Length && t != null; i++)
                    {
                        string step = parts[i];
                        int k = Nth(ref step);
                        // A plain name uses Transform.Find. NAME#N counts only direct children
                        // with exactly that name.
                        Transform next = k == 0 ? t.Find(step) : t.Cast<Transform>().Where(c => c.name == step).Skip(k - 1).FirstOrDefault();
                        if (next == null)
                            foreach (Transform c in t)
                            {
                                // Fallback: the first direct child whose subtree (inactive objects
                                // included) holds a Text reading exactly this step.
                                var label = c.GetComponentInChildren<UnityEngine.UI.Text>(true);
                                if (label != null && label.text == parts[i]) { next = c; break; }
                            }
                        t = next;
                    }
                    // If the path fails under this root, the search goes on to the next root with
                    // the same name.
                    if (t != null) return t.gameObject;
                }
            return null;
        }
        // "NAME#N": the Nth object of that name (1 the first), or 0 for a plain name.
        static int Nth(ref string step)
        {
            int i = step.LastIndexOf('#');
            // Returns 0 and leaves the step unchanged when there is no '#', no number after it, or
            // a number below 1. "Button#2" yields "Button" and 2, while "Item#0" stays a plain
            // name.
            if (i < 0 || !int.TryParse(step.Substring(i + 1), out int n) || n < 1) return 0;
            step = step.Substring(0, i);
            return n;
        }
        static GameObject Need(string path, bool active)
        {
            var g = Find(path);
            if (g == null) throw new ArgumentException("no object at " + path);
            if (active && !g.activeInHierarchy) throw new ArgumentException(path + " is not active");
            return g;
        }

        string Aim(Vector3 point)
        {
            Camera cam = Camera.main;
            if (cam == null) return "no main camera";
            aimAt = point;
            cam.transform.LookAt(point);
            // The pointer is moved to the screen centre so that it lines up with the aimed point
            // at the middle of the view.
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Engine.Frame();
            return "";
        }

        static string Call(GameObject g, string component, string method, string[] args)
        {
            // The component is matched by its simple type name, and the first match on the object
            // wins.
            Component c = g.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == component);
            if (c == null) return "no " + component + " on " + g.name;
            // Picks the first method, in reflection order, with that name that has at least as
            // many parameters as arguments given and no more required ones than that. For example,
            // Foo(int a, bool b = true) fits one or two arguments.
            var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length >= args.Length && x.GetParameters().Count(p => !p.IsOptional) <= args.Length);
            if (m == null) return "no method " + method + " with " + args.Length + " arguments on " + component;
            var ps = m.GetParameters();
            object[] values = new object[ps.Length];   // the optional parameters left out keep their defaults
            // With Foo(int a, bool b = true) and the argument "3", values become [3, true].
            for (int i = 0; i < ps.Length; i++) values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            object r;
            try { r = m.Invoke(m.IsStatic ? null : c, values); }
            catch (TargetInvocationException e) { Engine.LogException(e.InnerException); return "error: " + e.InnerException.Message; }
            Engine.Frame();
            // A void method or a null result gives an empty line.
            return r == null || m.ReturnType == typeof(void) ? "" : r.ToString();
        }
        static object Convert(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t == typeof(GameObject)) return Need(s, false);
            // The argument is a path, and the value passed is that object's component of the
            // parameter type, or null if it has none.
            if (typeof(Component).IsAssignableFrom(t)) return Need(s, false).GetComponent(t);
            if (t.IsEnum) return Enum.Parse(t, s);
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static string List()
        {
            var b = new StringBuilder("scene " + SceneManager.GetActiveScene().name);
            foreach (var r in Engine.Roots()) List(b, r.transform, 1);
            return b.ToString();
        }
        static void List(StringBuilder b, Transform t, int depth)
        {
            // Indents two spaces per level, starting with roots at depth 1.
            b.Append('\n').Append(' ', depth * 2).Append(t.name);
            // Checks activeSelf, so only an object whose own flag is off is marked, not its
            // children.
            if (!t.gameObject.activeSelf) b.Append(" (inactive)");
            var names = t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToArray();
            if (names.Length > 0) b.Append(" [").Append(string.Join(", ", names)).Append(']');
            foreach (Transform c in t) List(b, c, depth + 1);
        }
    }
}
