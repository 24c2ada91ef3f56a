// Stand-in for the Unity engine (UnityEngine), not the engine: only what this project calls. GameObjects
// and components live in memory; output devices (Debug, Gizmos, AudioSource) print one line a call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine.UIElements;
using SN = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new();

        /// <summary>
        /// Without a name, this stub names the object "GameObject", whereas Unity names it "New
        /// Game Object".
        /// </summary>
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        // On an active GameObject the new component wakes and is enabled at once, as in the engine.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (activeSelf && component is MonoBehaviour behaviour) behaviour.Activate();
            return component;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            foreach (var behaviour in GetComponents<MonoBehaviour>())
                if (value) behaviour.Activate(); else behaviour.Deactivate();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 up => rotation * new Vector3(0, 1, 0);
    }

    /// <summary>
    /// Only Awake, OnEnable and OnDisable are ever sent here; Unity also sends Start, Update and
    /// the other messages.
    /// </summary>
    public class MonoBehaviour : Component
    {
        bool awake, isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awake && gameObject.activeSelf) Call(value ? "OnEnable" : "OnDisable");
            }
        }

        internal void Activate()
        {
            if (!awake) { awake = true; Call("Awake"); }
            if (isEnabled) Call("OnEnable");
        }

        internal void Deactivate()
        {
            if (awake && isEnabled) Call("OnDisable");
        }

        void Call(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one => new(1, 1, 1);
        /// <summary>
        /// System.Numerics returns NaN components for a zero vector, whereas Unity's normalized
        /// returns zero for any vector of magnitude 1e-5 or less.
        /// </summary>
        public Vector3 normalized => SN.Vector3.Normalize(this);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static implicit operator SN.Vector3(Vector3 v) => new(v.x, v.y, v.z);
        public static implicit operator Vector3(SN.Vector3 v) => new(v.X, v.Y, v.Z);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion AngleAxis(float degrees, Vector3 axis) => SN.Quaternion.CreateFromAxisAngle(axis.normalized, degrees * Mathf.Deg2Rad);
        public static Quaternion Inverse(Quaternion q) => SN.Quaternion.Inverse(q);
        public static Vector3 operator *(Quaternion q, Vector3 v) => SN.Vector3.Transform(v, q);
        public static implicit operator SN.Quaternion(Quaternion q) => new(q.x, q.y, q.z, q.w);
        public static implicit operator Quaternion(SN.Quaternion q) => new(q.X, q.Y, q.Z, q.W);
    }

    public struct Matrix4x4
    {
        // Row-vector form, as System.Numerics keeps it.
        SN.Matrix4x4 m;

        public static Matrix4x4 identity => new() { m = SN.Matrix4x4.Identity };
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) =>
            new() { m = SN.Matrix4x4.CreateScale(s) * SN.Matrix4x4.CreateFromQuaternion(q) * SN.Matrix4x4.CreateTranslation(pos) };

        /// <summary>
        /// Unlike Unity's MultiplyPoint, this does not divide by w; the result is the same for the
        /// affine matrices TRS builds.
        /// </summary>
        public Vector3 MultiplyPoint(Vector3 point) => SN.Vector3.Transform(point, m);
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color cyan => new(0, 1, 1, 1);
        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new(1, 1, 1, 1);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireCube(Vector3 center, Vector3 size) =>
            Console.WriteLine($"Gizmos.DrawWireCube: center {center} size {size} color {color}, world center {matrix.MultiplyPoint(center)}");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
    }

    public static class Random
    {
        static readonly System.Random generator = new();
        /// <summary>
        /// NextDouble stays below 1, so max is not aimed for, whereas Unity's float Range counts
        /// max as inclusive.
        /// </summary>
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = PI / 180f;
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, float> floats = new();

        public static float GetFloat(string key, float defaultValue) => floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => floats[key] = value;
        public static void Save() { }
    }

    // Clips are blank placeholders: only their names are kept.
    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new() { name = name };
    }

    public class AudioSource : Component
    {
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;

        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Console.WriteLine(FormattableString.Invariant($"AudioSource: {clip.name} at {transform.position} volume {volume * volumeScale:0.###} pitch {pitch:0.###}"));
    }

    public static class Resources
    {
        // Loads Resources/<path>.uxml beside the program as a VisualTreeAsset, the one kind of asset loaded here.
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".uxml");
            return File.Exists(file) ? new VisualTreeAsset(XElement.Load(file)) as T : null;
        }
    }

    // Loads a component as a scene does: its serialized fields are set before it wakes.
    public static class SceneLoader
    {
        public static T Load<T>(string name, params (string field, object value)[] serialized) where T : Component, new()
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            foreach (var (field, value) in serialized)
                typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
            go.SetActive(true);
            return component;
        }
    }

    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.VFX
{
    // Values that travel with one event.
    public class VFXEventAttribute
    {
        internal readonly SortedDictionary<string, object> values = new();

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInt(string name, int value) => values[name] = value;
        public void SetVector3(string name, Vector3 value) => values[name] = value;
    }

    // Keeps the properties set on it. As in the engine, an event waits for the effects' update at the end
    // of the frame (World.Update), then prints with the properties as they are then and its own attributes.
    public class VisualEffect : Component
    {
        static readonly List<(VisualEffect effect, string name, SortedDictionary<string, object> attributes)> waiting = new();
        readonly SortedDictionary<string, object> properties = new();

        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetInt(string name, int value) => properties[name] = value;
        public void SetVector3(string name, Vector3 value) => properties[name] = value;

        public VFXEventAttribute CreateVFXEventAttribute() => new();

        public void SendEvent(string eventName) => SendEvent(eventName, null);

        // The attribute's values are copied, so it may be reused for the next event.
        public void SendEvent(string eventName, VFXEventAttribute eventAttribute) =>
            waiting.Add((this, eventName, new(eventAttribute?.values ?? new())));

        internal static void UpdateAll()
        {
            foreach (var (vfx, name, attributes) in waiting)
                Console.WriteLine(FormattableString.Invariant($"VisualEffect {vfx.gameObject.name}: {name} {string.Join(" ", vfx.properties.Concat(attributes).Select(p => $"{p.Key}={p.Value}"))}"));
            waiting.Clear();
        }
    }
}

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        readonly List<VisualElement> children = new();
        VisualElement parent;

        public string name { get; set; }
        public int childCount => children.Count;

        public void Add(VisualElement child)
        {
            child.parent?.children.Remove(child);
            child.parent = this;
            children.Add(child);
        }

        public void Clear()
        {
            foreach (var child in children) child.parent = null;
            children.Clear();
        }

        // The first element of the type with that name, this one or below it.
        public T Q<T>(string name) where T : VisualElement =>
            this is T self && this.name == name ? self : children.Select(c => c.Q<T>(name)).FirstOrDefault(found => found != null);
    }

    public class ChangeEvent<T>
    {
        public T newValue { get; init; }
    }

    public class Slider : VisualElement
    {
        float current;
        Action<ChangeEvent<float>> changed;

        public string label { get; set; }
        public float lowValue { get; set; }
        public float highValue { get; set; } = 10f;

        public float value
        {
            get => current;
            set
            {
                var previous = current;
                SetValueWithoutNotify(value);
                if (previous != current) changed?.Invoke(new ChangeEvent<float> { newValue = current });
            }
        }

        public void SetValueWithoutNotify(float newValue) => current = Math.Clamp(newValue, lowValue, highValue);
        public void RegisterValueChangedCallback(Action<ChangeEvent<float>> callback) => changed += callback;
    }

    // A UXML view; CloneTree builds its elements (VisualElement and Slider, with name, label, low-value
    // and high-value).
    public class VisualTreeAsset : Object
    {
        readonly XElement uxml;
        internal VisualTreeAsset(XElement uxml) => this.uxml = uxml;

        public VisualElement CloneTree() => Build(uxml);

        static VisualElement Build(XElement x)
        {
            var element = x.Name.LocalName == "Slider"
                ? new Slider { label = (string)x.Attribute("label"), lowValue = (float?)x.Attribute("low-value") ?? 0f, highValue = (float?)x.Attribute("high-value") ?? 10f }
                : new VisualElement();
            element.name = (string)x.Attribute("name");
            foreach (var child in x.Elements()) element.Add(Build(child));
            return element;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        VisualElement root;

        public VisualTreeAsset visualTreeAsset { get; set; }
        public VisualElement rootVisualElement => root ??= visualTreeAsset?.CloneTree() ?? new VisualElement();
    }
}
