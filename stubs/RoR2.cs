// A plain stand-in for the game: only the members that CowboySkins and its example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    /// <summary>
    /// The game's BodyIndex has None as -1; this enum names no values, so a body that FindBodyIndex
    /// misses comes back as an unnamed (BodyIndex)-1.
    /// </summary>
    public enum BodyIndex
    {
    }

    public class ResourceAvailability
    {
        private Action onAvailable;
        private bool available;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
            }
            else
            {
                onAvailable += callback;
            }
        }

        public void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
        public static readonly ResourceAvailability availability = new ResourceAvailability();

        /// <summary>The game fills the catalog with its body prefabs and their models' skins.</summary>
        public static void SetBodyPrefabs(GameObject[] prefabs)
        {
            bodyPrefabs = prefabs;
            skins = prefabs
                .Select(prefab => prefab.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins)
                .ToArray();
        }

        public static GameObject FindBodyPrefab(string bodyName)
        {
            return bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);
        }

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab)
        {
            return (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
        }
    }

    public class Language
    {
        private readonly Dictionary<string, string> ownStrings;
        private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        public Language(Dictionary<string, string> ownStrings)
        {
            this.ownStrings = ownStrings;
        }

        /// <summary>
        /// The game's LoadStrings reads its language files; this one copies only the dictionary
        /// passed to the constructor, after dropping every token set before.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            stringsByToken.Clear();
            foreach (KeyValuePair<string, string> pair in ownStrings)
            {
                stringsByToken[pair.Key] = pair.Value;
            }
        }

        public void SetStringByToken(string token, string localizedString)
        {
            stringsByToken[token] = localizedString;
        }

        public string GetLocalizedStringByToken(string token)
        {
            return stringsByToken.TryGetValue(token, out string localizedString) ? localizedString : token;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class SkinDef : ScriptableObject
    {
        public SkinDef[] baseSkins;
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        private Renderer[] bakedRenderers;

        /// <summary>Bakes the skin from its fields, as the game does when a skin loads.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
            bakedRenderers = rendererInfos.Select(info => info.renderer)
                .Concat(meshReplacements.Select(replacement => replacement.renderer))
                .Distinct()
                .ToArray();
        }

        public struct GameObjectActivation
        {
        }

        public struct MeshReplacement
        {
            public Mesh mesh;
            public Renderer renderer;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }
}
