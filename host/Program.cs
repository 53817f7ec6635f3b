// The start: plays the Unity player's part. It registers the scene and prefab table, loads the Home
// screen, and then reads typed commands, one a line, from standard input; frames run between
// commands while coroutines are pending.
using System;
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
        /// <summary>Where command answers and printed addresses go (the console, or a test's writer).</summary>
        public static TextWriter Out = Console.Out;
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
            var started = DateTime.UtcNow;
            for (int i = 0; (i < minFrames || Runtime.Pending) && !Quit; i++)
            {
                bool io = Runtime.WaitingOnIO;
                if (i >= MaxFrames && !(io && DateTime.UtcNow - started < TimeSpan.FromSeconds(30))) break;
                if (io) Thread.Sleep(1);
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
                case "type":
                    var args = rest.Split(new[] { ' ' }, 2);
                    ok = Type(args[0], args.Length > 1 ? args[1] : ""); break;
                case "key":
                    if (Enum.TryParse(rest, true, out KeyCode key)) Input.Press(key);
                    else { Out.WriteLine("no key " + rest); ok = false; }
                    break;
                case "pick":
                    ok = SimpleFileBrowser.FileBrowser.Pick(rest == "cancel" ? null : rest);
                    if (!ok) Out.WriteLine("no dialog is open, or no such file: " + rest);
                    break;
                case "mic": Microphone.SourceFile = rest; break;
                case "wait":
                    Settle(int.TryParse(rest, out int frames) ? frames : 1);
                    return true;
                case "show": Show(); return true;
                case "quit": Application.Quit(); return true;
                default: Out.WriteLine("unknown command " + verb); return false;
            }
            Settle();
            return ok;
        }

        static T Control<T>(string name) where T : Component
        {
            return Runtime.SceneObjects().Where(g => g.name == name && g.activeInHierarchy)
                .Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        static bool Click(string name)
        {
            var control = Control<Selectable>(name);
            if (control == null || !control.IsInteractable())
            {
                Out.WriteLine("no active, interactable control " + name);
                return false;
            }
            var data = new PointerEventData(EventSystem.current);
            foreach (var handler in control.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
            return true;
        }

        static bool Type(string name, string text)
        {
            var field = Control<TMP_InputField>(name);
            if (field == null || !field.IsInteractable())
            {
                Out.WriteLine("no active input field " + name);
                return false;
            }
            field.Type(text);
            return true;
        }

        /// <summary>Prints the screen, its open windows, the active texts and the usable controls.</summary>
        public static void Show()
        {
            Out.WriteLine("[" + SceneManager.GetActiveScene().name + "]");
            foreach (var root in Runtime.Roots().Where(r => r.activeInHierarchy))
                Print(root.transform, 0);
        }

        static void Print(Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var go = t.gameObject;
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
                Out.WriteLine(new string(' ', depth * 2) + line + (label != null ? " \"" + label + "\"" : "") + (selectable != null && !selectable.IsInteractable() ? " (disabled)" : ""));
            }
            foreach (Transform c in t) Print(c, depth + (go.GetComponent<CanvasGroup>() != null ? 1 : 0));
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            Host.Start();
            string line;
            while (!Host.Quit && (line = Console.ReadLine()) != null)
                Host.Do(line);
            return 0;
        }
    }
}
