// Stand-in for the UnityEngine types the mod uses: objects, components, transforms, textures,
// sprites, renderers and coroutines. Not Unity; GameHost runs the lifecycle and the clock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        int instanceId = nextId++;
        internal bool destroyed;
        public string name { get; set; }

        public int GetInstanceID() { return instanceId; }

        internal Object CloneShallow()
        {
            Object o = (Object)MemberwiseClone();
            o.instanceId = nextId++;
            return o;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return instanceId; }

        /// <summary>
        /// Destruction happens at once. A GameObject goes through Util.KDestroyGameObject, and a
        /// component is cleaned up and flagged destroyed before this returns, while Unity defers
        /// destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) Util.KDestroyGameObject(go);
            else if (obj is Component c && !(c.gameObject is null)) c.gameObject.RemoveComponent(c);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component { }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float wakeTime;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, routine = routine };
            if (GameHost.Step(c)) GameHost.coroutines.Add(c);
            return c;
        }
    }

    public class WaitForSeconds
    {
        public float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal Dictionary<int, List<KeyValuePair<object, Action<object>>>> handlers =
            new Dictionary<int, List<KeyValuePair<object, Action<object>>>>();
        internal bool initialized;
        public bool activeSelf { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform { get { return GetComponent<Transform>(); } }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        /// <summary>
        /// This looks only at the object's own components, since objects here have no children.
        /// Unity's version also searches the children.
        /// </summary>
        public T GetComponentInChildren<T>() { return GetComponent<T>(); }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            AttachComponent(c);
            // The lifecycle runs at once if the object was ever activated, even if it is inactive
            // now. Unity waits until an inactive object is next activated before running Awake on
            // a component added to it.
            if (initialized && c is KMonoBehaviour k)
            {
                k.RunPrefabInit();
                k.RunSpawn();
            }
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
        }

        internal void RemoveComponent(Component c)
        {
            if (c is KMonoBehaviour k) k.RunCleanUp();
            components.Remove(c);
            c.destroyed = true;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (!value || initialized) return;
            initialized = true;
            List<Component> list = new List<Component>(components);
            foreach (Component c in list)
                if (c is KMonoBehaviour k) k.RunPrefabInit();
            foreach (Component c in list)
                if (c is KMonoBehaviour k && !k.destroyed) k.RunSpawn();
            KPrefabID id = GetComponent<KPrefabID>();
            if (id != null && id.prefabSpawnFn != null) id.prefabSpawnFn(this);
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, name = texture != null ? texture.name : null };
        }
    }

    public static class ImageConversion
    {
        /// <summary>Reads a PNG's size into the texture; false for bytes that are no PNG.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Only the signature and the header's width and height are read, and no pixels are
            // decoded. JPG data, which Unity also loads, gives false here.
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (tex == null || data == null || data.Length < 24) return false;
            for (int i = 0; i < sig.Length; i++)
                if (data[i] != sig[i]) return false;
            tex.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            tex.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; }
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        public static int Range(int min, int max) { return rng.Next(min, max); }
    }

    public static class Debug
    {
        public static void Log(object message) { global::Debug.Log(message); }
        public static void LogWarning(object message) { global::Debug.LogWarning(message); }
    }
}
