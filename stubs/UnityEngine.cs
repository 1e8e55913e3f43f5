// A plain stand-in for the Unity engine: only the members that CowboySkins and its example call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        internal static void RunAwake(object obj)
        {
            // Only a non-public Awake is found here; Unity calls Awake whatever its access.
            obj.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.Invoke(obj, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T obj = new T();
            RunAwake(obj);
            return obj;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public readonly List<Transform> children = new List<Transform>();
    }

    public class Renderer : Component
    {
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // The name is copied once here; in Unity a component's name is always its GameObject's
            // name.
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            RunAwake(component);
            return component;
        }

        /// <summary>
        /// includeInactive is ignored, as nothing here is ever inactive; Unity with false skips
        /// inactive children.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }
    }

    public class Shader : Object
    {
        private static readonly List<Shader> shaders = new List<Shader>();

        /// <summary>Made by the game; Find looks it up by name from then on.</summary>
        public Shader(string name)
        {
            this.name = name;
            shaders.Add(this);
        }

        public static Shader Find(string name)
        {
            return shaders.FirstOrDefault(shader => shader.name == name);
        }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
    }

    /// <summary>
    /// A bundle here is a text list of asset paths. Each path loads as one blank asset of the
    /// type first asked for, the same instance on every call.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loadedBundles = new List<AssetBundle>();
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            foreach (string path in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                bundle.assets[Key(path)] = null;
            }
            loadedBundles.Add(bundle);
            return bundle;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return loadedBundles;
        }

        public T LoadAsset<T>(string name) where T : Object, new()
        {
            string key = Key(name);
            if (!assets.TryGetValue(key, out Object asset))
            {
                return null;
            }
            if (asset == null)
            {
                assets[key] = asset = new T { name = Path.GetFileNameWithoutExtension(name.Replace('\\', '/')) };
            }
            return asset as T;
        }

        private static string Key(string path)
        {
            return path.Replace('\\', '/').ToLowerInvariant();
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only Unity's first two members, with its values 0 and 1; TwoSided and ShadowsOnly are left
    /// out.
    /// </summary>
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
