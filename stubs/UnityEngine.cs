// Stand-in for the Unity engine (UnityEngine), the host that runs these scripts: only what src/,
// the example and the tests call, plus the host's part of creating components, sending their
// messages and running their coroutines one frame at a time. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static implicit operator bool(Object o)
        {
            // Only a null reference converts to false here, while in Unity a destroyed object also
            // converts to false.
            return (object)o != null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class Transform : Component
    {
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
    }

    public class MonoBehaviour : Behaviour
    {
        private static List<Coroutine> running = new List<Coroutine>();

        // Runs the coroutine to its first yield now; RunFrame takes it on from there.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine };
            if (routine.MoveNext())
                running.Add(coroutine);
            return coroutine;
        }

        // One frame: one step of each running coroutine. Gives how many still run.
        public static int RunFrame()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (!coroutine.routine.MoveNext())
                    running.Remove(coroutine);
            }
            return running.Count;
        }
    }

    public class GameObject : Object
    {
        public readonly Transform transform = new Transform();
        private List<Component> components = new List<Component>();

        public GameObject()
        {
            transform.gameObject = this;
            activeSelf = true;
        }

        public bool activeSelf { get; private set; }

        /// <summary>
        /// Deactivating sends nothing here, where Unity sends OnDisable; reactivating sends
        /// OnEnable to the components, as in Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            bool enabling = value && !activeSelf;
            activeSelf = value;
            if (enabling)
                SendMessage("OnEnable");
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        // Fills the component's serialized fields as its prefab would, then sends Awake and OnEnable.
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Unity's AddComponent leaves serialized reference fields unset; this stub fills each
            // with a fresh object, as instantiating a prefab would.
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(SerializeField)))
                        field.SetValue(component, FromPrefab(field.FieldType));
                }
            }
            Send(component, "Awake", null);
            Send(component, "OnEnable", null);
            return component;
        }

        // A widget or GameObject of its own for each field; an array holds five, as the shop row's
        // upgrade bar has five notches.
        private static object FromPrefab(Type type)
        {
            if (type == typeof(GameObject))
                return new GameObject();
            if (!type.IsArray)
                return new GameObject().AddComponent(type);
            Array array = Array.CreateInstance(type.GetElementType(), 5);
            for (int i = 0; i < array.Length; i++)
                array.SetValue(FromPrefab(type.GetElementType()), i);
            return array;
        }

        /// <summary>
        /// Components lacking the method are skipped silently, while Unity's SendMessage by default
        /// logs an error when no component receives it.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in components.ToArray())
                Send(component, methodName, value);
        }

        private static void Send(Component component, string methodName, object value)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
                method.Invoke(component, method.GetParameters().Length == 0 ? null : new object[] { value });
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class Texture : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        // The Resources folder copied beside the build: a .txt file loads as a TextAsset, any
        // other file as a Texture.
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, path + ".*") : new string[0];
            if (files.Length == 0)
                return null;
            Object asset = files[0].EndsWith(".txt") ? new TextAsset { text = File.ReadAllText(files[0]) } : new Texture();
            asset.name = path;
            return asset as T;
        }

        /// <summary>
        /// Does nothing, unlike Unity, which frees the asset.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept only in memory for one run, while Unity's PlayerPrefs persist between runs.
        /// </summary>
        private static Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static bool HasKey(string key)
        {
            return prefs.ContainsKey(key);
        }

        public static string GetString(string key)
        {
            object value;
            return prefs.TryGetValue(key, out value) && value is string ? (string)value : "";
        }

        public static void SetString(string key, string value)
        {
            prefs[key] = value;
        }

        public static int GetInt(string key)
        {
            object value;
            return prefs.TryGetValue(key, out value) && value is int ? (int)value : 0;
        }

        public static void SetInt(string key, int value)
        {
            prefs[key] = value;
        }

        public static void DeleteAll()
        {
            prefs.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
