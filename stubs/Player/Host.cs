// Part of the player stand-in: the host's side of a running game. It loads scenes, runs frames of
// 1/60 s and turns typed commands into clicks, pointer events and text input.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public static class Host
    {
        public const float Frame = 1f / 60f;

        /// <summary>The version server that AppInfoManager talks to (--server).</summary>
        public static string ServerUrl = "http://127.0.0.1:5080";

        /// <summary>Clears the world, registers the scene builders and loads the first scene.</summary>
        public static void Start(string scene)
        {
            PlayerLoop.Reset();
            Scenes.Register();
            Load(scene);
        }

        public static void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            PlayerLoop.Step(Frame);
        }

        public static void Wait(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Frame); i > 0 && !PlayerLoop.QuitRequested; i--) PlayerLoop.Step(Frame);
        }

        static GameObject Find(string name)
        {
            var go = GameObject.Find(name);
            if (go == null) Debug.Log($"(no active object named {name})");
            return go;
        }

        /// <summary>A Button's click, or the pointer-down wired on a 3D object.</summary>
        public static void Click(string name)
        {
            var go = Find(name);
            if (go == null) return;
            var button = go.GetComponent<Button>();
            if (button != null && !button.interactable) Debug.Log($"({name} is not interactable)");
            button?.OnPointerClick(new PointerEventData());
            foreach (var handler in go.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(new PointerEventData());
        }

        public static void Enter(string name)
        {
            foreach (var handler in Find(name)?.GetComponents<IPointerEnterHandler>() ?? new IPointerEnterHandler[0]) handler.OnPointerEnter(new PointerEventData());
        }

        public static void Exit(string name)
        {
            foreach (var handler in Find(name)?.GetComponents<IPointerExitHandler>() ?? new IPointerExitHandler[0]) handler.OnPointerExit(new PointerEventData());
        }

        public static void Type(string name, string text)
        {
            var field = Find(name)?.GetComponent<TMP_InputField>();
            if (field != null) field.text = text;
        }

        /// <summary>Prints the active objects, with the text of active texts and the state of controls.</summary>
        public static void Show()
        {
            var lines = new StringBuilder();
            foreach (var root in GameObject.all.Where(g => g.transform.parent == null && !g.isPrefab && g.activeSelf).ToList())
                Describe(root.transform, 0, lines);
            Console.Write(lines);
        }

        static void Describe(Transform t, int depth, StringBuilder lines)
        {
            var go = t.gameObject;
            var parts = go.components.Select(Detail).Where(d => d != null).ToList();
            if (go.transform.position.magnitude > 1e-3f) parts.Add("at " + go.transform.position);
            if (go.transform.eulerAngles.magnitude > 1e-2f) parts.Add("turned " + go.transform.eulerAngles);
            lines.AppendLine(new string(' ', depth * 2) + go.name + (parts.Count > 0 ? "  " + string.Join("  ", parts) : ""));
            foreach (Transform child in t)
                if (child.gameObject.activeSelf) Describe(child, depth + 1, lines);
        }

        static string Detail(Component c)
        {
            switch (c)
            {
                case TMP_Text text: return text.enabled ? $"\"{text.text.Replace("\n", "\\n")}\"" : "(text hidden)";
                case TMP_InputField input: return $"[input \"{input.text}\"]";
                case Button button: return button.interactable ? "[button]" : "[button, not interactable]";
                case Slider slider: return $"[slider {slider.value:F2}/{slider.maxValue:F2}]";
                case CanvasGroup group when group.alpha < 1f: return $"alpha={group.alpha:F2}";
                case Renderer renderer: return (renderer.enabled ? "" : "(hidden) ") + ColorName(renderer.material.color);
                case Animator animator:
                    var state = new[] { animator.CurrentState }.Where(s => s != null);
                    return $"[animator {string.Join(" ", state.Concat(animator.Parameters.Select(p => $"{p.Key}={p.Value}")))}]";
                default: return null;
            }
        }

        static string ColorName(Color c) =>
            c.Equals(Color.white) ? "white" : c.Equals(Color.yellow) ? "yellow" : c.Equals(Color.red) ? "red" : c.ToString();

        /// <summary>Runs one command line; false when the player should end.</summary>
        public static bool Execute(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
            string Arg(int i) => parts.Length > i ? parts[i] : "";
            switch (parts[0])
            {
                case "click": Click(Arg(1)); break;
                case "enter": Enter(Arg(1)); break;
                case "exit": Exit(Arg(1)); break;
                case "type": Type(Arg(1), Arg(2)); break;
                case "wait": Wait(float.Parse(Arg(1), CultureInfo.InvariantCulture)); break;
                case "show": Show(); break;
                case "load": Load(Arg(1)); break;
                case "example": Examples.Run(); break;
                case "quit": return false;
                default: Console.WriteLine("commands: click NAME, enter NAME, exit NAME, type NAME TEXT, wait SECONDS, show, load SCENE, example, quit"); break;
            }
            return !PlayerLoop.QuitRequested;
        }
    }
}
