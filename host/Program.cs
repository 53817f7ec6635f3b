// The start: plays the Unity player's part. It registers the scene and prefab table, loads the Home
// screen, and then reads typed commands, one a line, from standard input; frames run between
// commands while coroutines are pending.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public static class Host
    {
        public static bool Quit { get; private set; }
        const int MaxFrames = 600;

        /// <summary>Starts the player on the Home screen (build index 0), as a fresh install would run it.</summary>
        public static void Start(int scene = 0)
        {
            Runtime.Reset();
            Quit = false;
            Scenes.Register();
            Application.OnQuit = () => Quit = true;
            SceneManager.LoadScene(scene);
            Runtime.EndOfFrame();
            Settle();
        }

        /// <summary>Runs frames until no coroutine, destroy or scene load is pending (or a frame cap).</summary>
        public static void Settle(int minFrames = 1)
        {
            // While a request is in flight (up to 30 s) no frame runs, so a slow disk or server
            // lets no timer run out: game time stands still as if the request were instant.
            var started = DateTime.UtcNow;
            for (int i = 0; (i < minFrames || Runtime.Pending) && !Quit; i++)
            {
                while (Runtime.WaitingOnIO && DateTime.UtcNow - started < TimeSpan.FromSeconds(30)) Thread.Sleep(1);
                if (i >= MaxFrames && i >= minFrames) break;
                Runtime.Frame();
            }
        }

        /// <summary>Runs one typed command and the frames after it; false when the command failed.</summary>
        public static bool Do(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            string verb = parts[0], rest = parts.Length > 1 ? parts[1].Trim() : "";
            bool ok = true;
            switch (verb)
            {
                case "": return true;
                case "click": ok = Click(rest); break;
                case "hold": ok = Hold(rest); break;
                case "type":
                    var args = rest.Split(new[] { ' ' }, 2);
                    ok = Type(args[0], args.Length > 1 ? args[1] : ""); break;
                case "key":
                    if (Enum.TryParse(rest, true, out KeyCode key)) Input.Press(key);
                    else { Console.WriteLine("no key " + rest); ok = false; }
                    break;
                case "pick":
                    string picked = rest == "cancel" ? null : rest;
                    ok = SimpleFileBrowser.FileBrowser.IsOpen ? SimpleFileBrowser.FileBrowser.Pick(picked)
                        : NativeGallery.IsOpen ? NativeGallery.Pick(picked) : NativeFilePicker.Pick(picked);
                    if (!ok) Console.WriteLine("no dialog is open, or no such file: " + rest);
                    break;
                case "tap": ok = Tap(rest); break;
                case "drag":
                    var ends = rest.Split(new[] { ' ' }, 2);
                    ok = ends.Length == 2 && Drag(ends[0], ends[1].Trim());
                    if (ends.Length < 2) Console.WriteLine("drag NAME TARGET");
                    break;
                case "turn": ok = Turn(rest); break;
                case "mic": Microphone.SourceFile = rest; break;
                case "mouse": ok = Mouse(rest); break;
                case "scroll":
                    if (float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float amount))
                    {
                        Input.SetAxis("Mouse ScrollWheel", amount);
                        Input.mouseScrollDelta = new Vector2(0, amount);
                    }
                    else { Console.WriteLine("no amount " + rest); ok = false; }
                    break;
                case "camera": easyar.CameraImageRenderer.FrameFile = rest == "" ? null : rest; break;
                case "see": ok = See(rest); break;
                case "wait":
                    Settle(int.TryParse(rest, out int frames) ? frames : 1);
                    return true;
                case "show": Show(); return true;
                case "attach": ok = Attach(rest); break;
                case "quit": Application.Quit(); return true;
                default: Console.WriteLine("unknown command " + verb); return false;
            }
            Settle();
            return ok;
        }

        /// <summary>The first usable control of that name (or path of names, "parent/child").</summary>
        static T Control<T>(string name) where T : Selectable
        {
            return Find(name, g => g.GetComponent<T>() is T c && c.IsInteractable() && !Blocked(c))?.GetComponent<T>();
        }

        static bool Matches(Transform t, string[] path)
        {
            for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != path[i]) return false;
            return true;
        }

        /// <summary>A mouse drag: "left|right|middle DX DY" presses that button and moves the pointer by DX, DY for a frame.</summary>
        static bool Mouse(string args)
        {
            var a = args.Split(' ');
            string[] buttons = { "left", "right", "middle" };
            int button = System.Array.IndexOf(buttons, a[0]);
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            if (button < 0 || a.Length < 3 || !float.TryParse(a[1], System.Globalization.NumberStyles.Float, inv, out float dx) || !float.TryParse(a[2], System.Globalization.NumberStyles.Float, inv, out float dy))
            {
                Console.WriteLine("mouse left|right|middle DX DY");
                return false;
            }
            var key = KeyCode.Mouse0 + button;
            Input.Press(key);
            Runtime.Frame();
            Input.Hold(key);
            Input.SetAxis("Mouse X", dx);
            Input.SetAxis("Mouse Y", dy);
            Input.mousePosition += new Vector3(dx, dy, 0);
            Runtime.Frame();
            Input.Release(key);
            return true;
        }

        /// <summary>A long press: the control is selected and the pointer held down on it for a second.</summary>
        static bool Hold(string name)
        {
            var control = Control<Selectable>(name);
            if (control == null)
            {
                Console.WriteLine("no active, interactable control " + name);
                return false;
            }
            EventSystem.current.SetSelectedGameObject(control.gameObject);
            Input.Press(KeyCode.Mouse0);
            Runtime.Frame();
            for (float held = 0; held < 1; held += Time.deltaTime)
            {
                Input.Hold(KeyCode.Mouse0);
                Runtime.Frame();
            }
            Input.Release(KeyCode.Mouse0);
            return true;
        }

        /// <summary>The first active object of that name (or path, NAME#N) that fits.</summary>
        static GameObject Find(string name, Func<GameObject, bool> fits)
        {
            var parts = name.Split('#');
            var path = parts[0].Split('/');
            int nth = parts.Length > 1 && int.TryParse(parts[1], out int n) ? n : 1;
            return Runtime.SceneObjects().Where(g => g.activeInHierarchy && Matches(g.transform, path) && fits(g)).Skip(nth - 1).FirstOrDefault();
        }

        static bool Solid(GameObject g) { return g.GetComponentsInChildren<Collider>().Any(c => c.enabled); }

        /// <summary>Where the main camera sees an object (the centre of its colliders), or a typed "x,y" screen point.</summary>
        static Vector3? ScreenPoint(string target)
        {
            var xy = target.Split(',');
            if (xy.Length == 2 && float.TryParse(xy[0], out float x) && float.TryParse(xy[1], out float y)) return new Vector3(x, y, 0);
            return Seen(Find(target, Solid));
        }

        /// <summary>Where the main camera sees an object with colliders (their first's centre); null for none.</summary>
        static Vector3? Seen(GameObject go)
        {
            if (go == null) return null;
            return Camera.main.WorldToScreenPoint(go.GetComponentsInChildren<Collider>().First(c => c.enabled).bounds.center);
        }

        /// <summary>
        /// The camera sees targets: "see NAME [NAME...] [DISTANCE]" places them DISTANCE (0.5 unless
        /// given) in front of it, several side by side from left to right; "see NAME lost" loses it.
        /// A target is named by its object or by its picture's file name.
        /// </summary>
        static bool See(string args)
        {
            var words = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string last = words.Count > 1 ? words[words.Count - 1] : "";
            bool lost = last == "lost", placed = float.TryParse(last, NumberStyles.Float, CultureInfo.InvariantCulture, out float distance);
            if (lost || placed) words.RemoveAt(words.Count - 1);
            if (!placed) distance = 0.5f;
            var all = UnityEngine.Object.FindObjectsOfType<easyar.TargetController>(true);
            var targets = words.Select(w => all.FirstOrDefault(t => t.name == w) ?? all.OfType<easyar.ImageTargetController>()
                .FirstOrDefault(t => Path.GetFileNameWithoutExtension(t.ImageFileSource.Path) == w || Path.GetFileName(t.ImageFileSource.Path) == w)).ToList();
            if (words.Count == 0 || targets.Contains(null))
            {
                Console.WriteLine("no target " + (words.Count == 0 ? "named" : words[targets.IndexOf(null)]) + "; targets: " +
                    string.Join(", ", all.Select(t => t.name + (t is easyar.ImageTargetController i ? " (" + Path.GetFileName(i.ImageFileSource.Path) + ")" : ""))));
                return false;
            }
            bool seen = true;
            for (int i = 0; i < targets.Count; i++)
            {
                if (lost) targets[i].Lose();
                else seen &= targets[i].See(distance, (i - (targets.Count - 1) / 2f) * 1.1f * Mathf.Abs(targets[i].transform.lossyScale.x));
            }
            return seen;
        }

        /// <summary>A touch on a 3D object (bare "tap": on the middle of the screen): the finger and the pointer go down on it, off the UI, for a frame.</summary>
        static bool Tap(string name)
        {
            var at = name == "" ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0) : Seen(Find(name, Solid));
            if (at == null)
            {
                Console.WriteLine("no object to touch " + name);
                return false;
            }
            var before = Input.mousePosition;
            EventSystem.current?.SetSelectedGameObject(null);   // a touch off the UI drops the UI selection
            Input.mousePosition = at.Value;
            Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = at.Value, tapCount = 1 } };
            Input.Press(KeyCode.Mouse0);
            Runtime.Frame();
            Input.mousePosition = before;
            return true;
        }

        /// <summary>
        /// A pointer drag: a code block (a Drag) is dropped on the drop slot TARGET (or the slot
        /// around it); a 3D object is pressed and the pointer moved to where TARGET is seen (an
        /// object, or an "x,y" screen point), as the transform gizmo drags the selected element.
        /// </summary>
        static bool Drag(string name, string target)
        {
            var from = Seen(Find(name, Solid));
            var to = ScreenPoint(target);
            if (from == null || to == null)
            {
                var block = Find(name, g => g.GetComponent<IBeginDragHandler>() != null);
                if (block != null) return DragBlock(block, target);
                Console.WriteLine("nothing to drag from " + name + " to " + target);
                return false;
            }
            var before = Input.mousePosition;
            EventSystem.current?.SetSelectedGameObject(null);
            Input.mousePosition = from.Value;
            Input.Press(KeyCode.Mouse0);
            Runtime.Frame();
            for (int step = 1; step <= 10; step++)
            {
                Input.Hold(KeyCode.Mouse0);
                Input.mousePosition = Vector3.Lerp(from.Value, to.Value, step / 10f);
                Runtime.Frame();
            }
            Input.Release(KeyCode.Mouse0);
            Runtime.Frame();
            Input.mousePosition = before;
            return true;
        }

        /// <summary>"AXIS DEGREES": a drag over ten frames on the transform gizmo's rotation ring of that axis (x, y or z).</summary>
        static bool Turn(string args)
        {
            var a = args.Split(' ');
            int axis = a.Length == 2 ? Array.IndexOf(new[] { "x", "y", "z" }, a[0]) : -1;
            var gizmo = UnityEngine.Object.FindObjectOfType<RuntimeGizmos.TransformGizmo>();
            if (axis < 0 || !float.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float degrees) || gizmo == null)
            {
                Console.WriteLine("turn x|y|z DEGREES, in the scene editor");
                return false;
            }
            var ring = Vector3.zero;
            ring[axis] = 1;
            for (int step = 0; step < 10; step++, Runtime.Frame())
                if (!gizmo.DragRing(ring, degrees / 10))
                {
                    Console.WriteLine("no rotation ring: nothing selected, or scaling");
                    return false;
                }
            return true;
        }

        /// <summary>Begin drag on the block, pointer enter on the drop slots around TARGET (outermost first), drag, drop on the innermost, end drag.</summary>
        static bool DragBlock(GameObject block, string target)
        {
            var over = Find(target, g => g.GetComponentInParent<IDropHandler>() != null);
            if (over == null)
            {
                Console.WriteLine("no drop slot " + target);
                return false;
            }
            var data = new PointerEventData(EventSystem.current) { position = block.transform.position, pointerDrag = block, dragging = true };
            foreach (var h in block.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
            Runtime.Frame();
            data.position = over.transform.position;
            // Disabled drop slots (those that don't take this block) get no pointer events.
            var slots = over.GetComponentsInParent<Behaviour>().Where(b => b is IDropHandler && b.isActiveAndEnabled).Reverse().ToList();
            foreach (var slot in slots) (slot as IPointerEnterHandler)?.OnPointerEnter(data);
            for (int i = 0; i < 2; i++)
            {
                foreach (var h in block.GetComponents<IDragHandler>()) h.OnDrag(data);
                Runtime.Frame();
            }
            if (slots.Count > 0) ((IDropHandler)slots.Last()).OnDrop(data);
            foreach (var h in block.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
            return true;
        }

        static bool Click(string name)
        {
            var control = Control<Selectable>(name);
            if (control == null)
            {
                Console.WriteLine("no active, interactable control " + name);
                return false;
            }
            Input.Press(KeyCode.Mouse0);
            var data = new PointerEventData(EventSystem.current);
            foreach (var handler in control.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
            return true;
        }

        /// <summary>A visible panel that covers the screen hides the controls behind it (those of a lower level).</summary>
        static bool Blocked(Component control)
        {
            var covers = Build.Covers.Where(c => c.Key != null && c.Key.activeInHierarchy && Visible(c.Key)).ToList();
            int level = covers.Where(c => control.transform.IsChildOf(c.Key.transform)).Select(c => c.Value).DefaultIfEmpty(-1).Max();
            return covers.Any(c => c.Value > level);
        }

        static bool Visible(GameObject panel)
        {
            var group = panel.GetComponent<CanvasGroup>();
            return group == null || group.alpha > 0 && group.blocksRaycasts;
        }

        static bool Type(string name, string text)
        {
            var field = Control<TMP_InputField>(name);
            if (field == null)
            {
                Console.WriteLine("no active input field " + name);
                return false;
            }
            field.Type(text);
            return true;
        }

        /// <summary>Adds a script (a MonoBehaviour of the program, by class name) on a new object of the loaded scene.</summary>
        static bool Attach(string script)
        {
            var type = typeof(Host).Assembly.GetTypes().FirstOrDefault(t => t.Name == script && typeof(MonoBehaviour).IsAssignableFrom(t));
            if (type == null)
            {
                Console.WriteLine("no script " + script);
                return false;
            }
            new GameObject(script).AddComponent(type);
            return true;
        }

        /// <summary>Prints the screen, its open windows, the active texts and the usable controls.</summary>
        public static void Show()
        {
            Console.WriteLine("[" + SceneManager.GetActiveScene().name + "]");
            foreach (var root in Runtime.Roots().Where(r => r.activeInHierarchy))
                Print(root.transform, 0);
            if (SimpleFileBrowser.FileBrowser.IsOpen)
                Console.WriteLine("[file dialog] " + SimpleFileBrowser.FileBrowser.Title + ": pick PATH or pick cancel");
            if (NativeGallery.IsOpen || NativeFilePicker.IsOpen)
                Console.WriteLine("[file picker]: pick PATH or pick cancel");
        }

        static void Print(Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var go = t.gameObject;
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.alpha == 0) return;
            if (group != null) Console.WriteLine(new string(' ', depth * 2) + "[" + go.name + "]");
            string line = null;
            var text = go.GetComponent<TMP_Text>();
            var selectable = go.GetComponent<Selectable>();
            if (go.GetComponent<TMP_InputField>() is TMP_InputField field) line = "input " + go.name + " = \"" + field.text + "\"";
            else if (selectable is Toggle toggle) line = "toggle " + go.name + (toggle.isOn ? " [x]" : " [ ]");
            else if (selectable != null) line = "button " + go.name;
            else if (text != null && text.text != "" && go.GetComponentInParent<Selectable>() == null) line = go.name + ": " + text.text;
            if (line != null)
            {
                string label = selectable != null && !(selectable is TMP_InputField) ? go.GetComponentsInChildren<TMP_Text>().Select(x => x.text).FirstOrDefault(x => x != "") : null;
                Console.WriteLine(new string(' ', depth * 2) + line + (label != null ? " \"" + label + "\"" : "") + (selectable != null && !selectable.IsInteractable() ? " (disabled)" : ""));
            }
            foreach (Transform c in t) Print(c, depth + (group != null ? 1 : 0));
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            using (args.Contains("--no-server") ? null : Server.StandInServer.FromSettings())
            {
                Host.Start();
                string line;
                while (!Host.Quit && (line = Console.ReadLine()) != null)
                    Host.Do(line);
            }
            return 0;
        }
    }
}
