// Stand-in for the Unity engine: only the members that the plug-ins, Core, the example and the
// tests call. It draws no pixels; Engine is the stand-in's own part that runs frames and keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Mouse2, Mouse3, Mouse4
    }

    public class Object
    {
        public virtual string name { get; set; }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return GameObject.s_live.Where(g => g.activeSelf).SelectMany(g => g.m_components.OfType<T>()).ToArray();
        }

        public static void Destroy(Object obj)
        {
            // Removal takes effect at once, and a component passed in removes its whole game
            // object, while Unity waits until the end of the frame and removes only that
            // component.
            GameObject.s_live.Remove(obj as GameObject ?? (obj as Component)?.gameObject);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            s_live.Add(this);
        }

        /// <summary>Adds the component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            if (activeSelf) Engine.Awake(component);
            return component;
        }

        /// <summary>Components added while the object was inactive wake when it turns active.</summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) m_components.ToList().ForEach(Engine.Awake);
        }

        public T GetComponent<T>() where T : class => m_components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool m_awake;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Only this object's own flag is checked, because this stub has no hierarchy, while Unity
        /// checks whether the object is active in the hierarchy.
        /// </summary>
        public bool isActiveAndEnabled => enabled && gameObject.activeSelf && GameObject.s_live.Contains(gameObject);
    }

    public class MonoBehaviour : Behaviour { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Input
    {
        internal static KeyCode s_down = KeyCode.None;
        /// <summary>
        /// Only one key can be down in a frame in this stub, while Unity reports each key pressed
        /// that frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == s_down;
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
    }

    /// <summary>Each control drawn in a frame becomes a line of Engine.DrawnLines.</summary>
    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            Engine.DrawnLines.Add("[" + text + "]");
            func(id);
            return screenRect;
        }

        public static void Label(string text) => Engine.DrawnLines.Add(text);

        /// <summary>
        /// Toggle, HorizontalSlider and TextField hand back what they were given, because no user
        /// can click, drag or type here, while Unity returns the changed value.
        /// </summary>
        public static bool Toggle(bool value, string text)
        {
            Engine.DrawnLines.Add((value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue)
        {
            value = Math.Clamp(value, leftValue, rightValue);
            Engine.DrawnLines.Add($"<{leftValue} |{value}| {rightValue}>");
            return value;
        }

        public static string TextField(string text)
        {
            Engine.DrawnLines.Add("[" + text + "_]");
            return text;
        }
    }

    /// <summary>
    /// The stand-in's own part, in place of the engine's loop: it presses keys and runs frames.
    /// </summary>
    public static class Engine
    {
        public static readonly List<string> DrawnLines = new List<string>();
        private static KeyCode s_pressed = KeyCode.None;

        /// <summary>Holds the key down during the next frame only.</summary>
        public static void PressKey(KeyCode key) => s_pressed = key;

        /// <summary>Calls Update on every live active MonoBehaviour that has one, then OnGUI.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Input.s_down = s_pressed;
            s_pressed = KeyCode.None;
            Behaviour[] behaviours = Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
            // Neither Start nor LateUpdate is ever sent in this stub, unlike Unity, which calls
            // Start before an object's first Update.
            foreach (Behaviour b in behaviours.Where(b => b.isActiveAndEnabled)) Message(b, "Update");
            DrawnLines.Clear();
            foreach (Behaviour b in behaviours.Where(b => b.isActiveAndEnabled)) Message(b, "OnGUI");
            Input.s_down = KeyCode.None;
        }

        internal static void Awake(Component target)
        {
            if (target.m_awake) return;
            target.m_awake = true;
            Message(target, "Awake");
        }

        private static void Message(Component target, string method)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
        }
    }
}
