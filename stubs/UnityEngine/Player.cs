// A stand-in for Unity's player (the engine can't run here): it starts the game through its
// [RuntimeInitializeOnLoadMethod] methods, runs frames on simulated time and plays a person's
// input from plain commands. The console player and the tests both drive it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public sealed class Player
    {
        public const float FrameTime = 1f / 30f;
        /// <summary>After a command, frames run until no coroutine waits, at most this long.</summary>
        public const float IdleLimit = 60f;
        public const string Commands = "show | click N | hover N | leave N | type TEXT | key escape | rightclick | wait S | quit";

        private readonly List<GameObject> _shown = new List<GameObject>();

        /// <summary>A new, empty scene with its data and resources folders.</summary>
        public Player(string dataFolder, string resourcesFolder)
        {
            Scene.Reset();
            Application.persistentDataPath = dataFolder;
            Application.QuitRequested = false;
            PlayerPrefs.Forget();
            Resources.Root = resourcesFolder;
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }

        public bool Quit => Application.QuitRequested;

        /// <summary>Calls the game's load methods, BeforeSceneLoad first, then runs it until idle.</summary>
        public void Start(Assembly game)
        {
            var methods = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(m => m.attribute != null)
                .OrderBy(m => m.attribute.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1);
            foreach (var (method, _) in methods.ToList()) Guard(() => method.Invoke(null, null));
            RunUntilIdle();
        }

        /// <summary>Runs one command line and returns what it prints.</summary>
        public string Do(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            string rest = words.Length > 1 ? words[1] : "";
            string output = "";
            switch (words[0])
            {
                case "show": output = string.Join("\n", Show()); break;
                // click calls onClick directly, even for a button that is not interactable or is
                // covered by another object, which Unity's pointer event handling would skip.
                case "click": output = OnShown(rest, go => go.GetComponent<Button>()?.onClick.Invoke()); break;
                case "hover": output = OnShown(rest, go => Point(go, true)); break;
                case "leave": output = OnShown(rest, go => Point(go, false)); break;
                case "type":
                    var field = Scene.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<InputField>())
                                     .FirstOrDefault(f => f != null && f.enabled);
                    if (field == null) return "There is no input field on the screen.";
                    field.text = rest;
                    Keyboard.current.enterKey.wasPressedThisFrame = true;
                    Guard(() => field.onEndEdit.Invoke(rest));
                    RunFrame();
                    break;
                case "key" when rest == "escape":
                    Keyboard.current.escapeKey.wasPressedThisFrame = true;
                    RunFrame();
                    break;
                case "rightclick":
                    Mouse.current.rightButton.wasPressedThisFrame = true;
                    RunFrame();
                    break;
                case "wait" when float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                    for (float end = Scene.Time + seconds; Scene.Time < end && !Quit;) RunFrame();
                    return "";
                case "quit": Application.Quit(); return "";
                default: return "Commands: " + Commands;
            }
            RunUntilIdle();
            return output;
        }

        /// <summary>Every text and button active in the hierarchy, in hierarchy order. Each button and
        /// each object with a pointer handler gets a number, with the texts inside it on its line.</summary>
        public List<string> Show()
        {
            _shown.Clear();
            var lines = new List<string>();
            foreach (var root in Scene.Roots.ToList()) Walk(root, lines);
            return lines;
        }

        public void RunUntilIdle()
        {
            float start = Scene.Time;
            do RunFrame();
            while (!Quit && Scene.Coroutines.Count > 0 && Scene.Time - start < IdleLimit);
        }

        /// <summary>Start for new behaviours, Update, coroutines, layout, meshes, then the frame's Destroy calls.</summary>
        public void RunFrame()
        {
            Scene.Frame++;
            // Time advances a fixed 1/30 s each frame, not by the real elapsed time as in Unity.
            Scene.Time += FrameTime;
            foreach (var b in Live<MonoBehaviour>().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            // Only Start and Update are called; Awake, OnEnable, LateUpdate and FixedUpdate, which
            // Unity's player loop also runs, never run here.
            foreach (var b in Live<MonoBehaviour>()) if (!b.destroyed) Call(b, "Update");
            foreach (var c in Scene.Coroutines.ToList())
                if (!c.Stopped && c.Owner.gameObject.activeInHierarchy && Scene.Frame >= c.WakeFrame && Scene.Time >= c.WakeAt - 1e-4f)
                    Guard(c.Step);
            foreach (var group in Live<LayoutGroup>()) group.Rebuild();
            foreach (var graphic in Scene.Dirty.ToList().Where(g => !g.destroyed && g.gameObject.activeInHierarchy))
            {
                Scene.Dirty.Remove(graphic);
                Guard(() => graphic.Rebuild(new VertexHelper()));
            }
            Scene.FlushDestroyed();
            Keyboard.current.enterKey.wasPressedThisFrame = false;
            Keyboard.current.numpadEnterKey.wasPressedThisFrame = false;
            Keyboard.current.escapeKey.wasPressedThisFrame = false;
            Mouse.current.rightButton.wasPressedThisFrame = false;
        }

        private static List<T> Live<T>() where T : Behaviour
            => Scene.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>())
                    .Where(b => b.enabled).ToList();

        private static void Call(MonoBehaviour behaviour, string name)
        {
            var method = behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                       null, Type.EmptyTypes, null);
            if (method != null) Guard(() => method.Invoke(behaviour, null));
        }

        // As in Unity, an exception in the game's code is logged and the frame goes on.
        private static void Guard(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        private string OnShown(string number, Action<GameObject> act)
        {
            if (!int.TryParse(number, out int n) || n < 1 || n > _shown.Count)
                return "No object " + number + " in the last show.";
            var go = _shown[n - 1];
            if (go.destroyed || !go.activeInHierarchy) return "Object " + n + " is no longer on the screen.";
            Guard(() => act(go));
            return "";
        }

        // The pointer moves to the middle of the object, which hears it enter or leave.
        private static void Point(GameObject go, bool enter)
        {
            if (go.transform is RectTransform rect)
                Mouse.current.position.value = rect.WorldOrigin + rect.rect.center;
            var data = new PointerEventData(Object.FindAnyObjectByType<EventSystem>());
            // Only handlers on the object itself hear the pointer; Unity's event system also sends
            // enter and exit to the object's parents.
            foreach (var c in go.components.ToList())
            {
                if (enter && c is IPointerEnterHandler e) e.OnPointerEnter(data);
                if (!enter && c is IPointerExitHandler x) x.OnPointerExit(data);
            }
        }

        private static bool Interactive(GameObject go)
            => go.components.Any(c => c is Button || c is IPointerEnterHandler || c is IPointerExitHandler);

        private static string TextOf(GameObject go)
        {
            var text = go.GetComponent<Text>();
            return text != null && text.enabled && !string.IsNullOrEmpty(text.text) ? text.text.Replace('\n', ' ') : null;
        }

        private void Walk(Transform t, List<string> lines)
        {
            if (!t.gameObject.activeSelf) return;
            if (Interactive(t.gameObject))
            {
                _shown.Add(t.gameObject);
                var texts = new List<string>();
                var nested = new List<Transform>();
                Collect(t, texts, nested);
                lines.Add("[" + _shown.Count + "] " + string.Join(" | ", texts));
                foreach (var inner in nested) Walk(inner, lines);
                return;
            }
            string own = TextOf(t.gameObject);
            if (own != null) lines.Add(own);
            foreach (var child in t.children.ToList()) Walk(child, lines);
        }

        private static void Collect(Transform t, List<string> texts, List<Transform> nested)
        {
            string own = TextOf(t.gameObject);
            if (own != null) texts.Add(own);
            foreach (var child in t.children.Where(c => c.gameObject.activeSelf))
            {
                if (Interactive(child.gameObject)) nested.Add(child);
                else Collect(child, texts, nested);
            }
        }
    }
}
