// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): game objects with their components,
// and the few value types and helpers the plug-in uses. Not an engine: nothing is drawn and no frames run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the part of Unity the plug-in uses: game objects whose components get Awake and
    /// Start called by reflection, plus value types and math helpers.
    /// </summary>
    public class Object
    {
        public string name;

        /// <summary>A missing object tests false, as in Unity.</summary>
        public static implicit operator bool(Object o) => o != null;
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Transform
    {
        public Vector3 localScale = Vector3.one;
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public readonly Transform transform = new Transform();
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "GameObject") => this.name = name;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>The component's Awake, then its Start, run at once on an active object, else when it is activated.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Start runs at once here; Unity defers it to just before the next frame update.
            if (activeSelf) Wake(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            bool waking = value && !activeSelf;
            activeSelf = value;
            // Unity runs Awake and Start once per component; here each reactivation runs both
            // again on every component.
            if (waking) components.ForEach(Wake);
        }

        static void Wake(Component component)
        {
            foreach (var message in new[] { "Awake", "Start" })
                component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color red => new Color(1f, 0f, 0f);
        public override string ToString() => FormattableString.Invariant($"RGBA({r}, {g}, {b}, {a})");
    }

    public class Texture2D : Object
    {
        readonly Color[] pixels;
        readonly int width;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Round(float f) => (float)Math.Round(f);
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unity's NetworkServer.active is false until a server is started; here it starts true.
    /// </summary>
    public static class NetworkServer
    {
        /// <summary>True on the host, which is the server; a client sets it false.</summary>
        public static bool active = true;
    }
}
