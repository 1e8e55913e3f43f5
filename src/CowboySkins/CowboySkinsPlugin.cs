/*
 * Loads an asset bundle embedded in the assembly and gives three of its materials a shader found
 * at runtime by name. It adds display text for two skin name tokens to the game's language
 * loading, and once the body catalog is ready it appends one new skin each to the Merc and Mage
 * bodies. Awake must run first, because it sets Instance and assetBundle, which the later
 * callbacks read. While the skins are built, SkinDef.Awake is detoured to a hook that skips it,
 * and the detour is removed afterward. Each skin builder catches and logs its own exceptions, so a
 * failure in one does not stop the other.
 */
using System;
using System.Collections.Generic;
using R2API.Utils;
using BepInEx;
using UnityEngine;
using RoR2;
using System.IO;
using UnityEngine.Rendering;
using MonoMod.RuntimeDetour.HookGen;
using System.Reflection;
using BepInEx.Logging;

[assembly: ManualNetworkRegistration]
[assembly: EnigmaticThunder.Util.ManualNetworkRegistration]

namespace CowboySkins
{
    [BepInPlugin("com.Syronia.CowboySkins", "CowboySkins", "0.0.2")]
    public class CowboySkinsPlugin :BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake and read only through InstanceLogger in the skin builders' catch blocks.
        /// </summary>
        internal static CowboySkinsPlugin Instance { get; private set; }
        /// <summary>
        /// The null-conditional gives null until Awake has assigned Instance.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;
        private static AssetBundle assetBundle;
        /// <summary>
        /// Holds the three materials after their shader swap and is only ever added to here.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        private void Awake()
        {
            Instance = this;

            // The name must match the embedded resource exactly. The stream is disposed when the
            // using block ends, after the bundle has been loaded from it.
            using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CowboySkins.syroniacowboyskins"))
            {
                assetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
            }

            // The skin builders call BodyCatalog.FindBodyPrefab, so they are deferred until the
            // catalog is available rather than run here.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Detours the public instance method Language.LoadStrings. The hook receives the
            // original as its first argument.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);

            // This runs within Awake, so it precedes BodyCatalogInit, which loads materials from
            // the same asset paths.
            ReplaceShaders();
        }

        private static void ReplaceShaders()
        {
            materialsWithRoRShader.Add(
                LoadMaterialWithReplacedShader("Assets/Resources/Cowboy/Merc Material.mat", "Hopoo Games/Deferred/Standard")
                );

            materialsWithRoRShader.Add(
                LoadMaterialWithReplacedShader("Assets/Resources/Cowboy/SwordMaterial.mat", "Hopoo Games/Deferred/Standard")
                );

            materialsWithRoRShader.Add(
                LoadMaterialWithReplacedShader("Assets/Resources/Cowboy/ArtiCowboy.mat", "Hopoo Games/Deferred/Standard")
                );
        }

        /// <summary>
        /// Loads the material by its path inside the bundle and overwrites its shader with whatever
        /// Shader.Find returns for the given name.
        /// </summary>
        private static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialPath);
            material.shader = Shader.Find(shaderName);
            return material;
        }

        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // Calling the original first means the two tokens below are set after the language's
            // own strings are loaded.
            orig(self);

            // Both tokens resolve to the same display name. Their keys must match the nameToken
            // values assigned in the skin builders.
            self.SetStringByToken("SYRONIA_SKIN_MERCCOWBOY_NAME", "Cowboy");
            self.SetStringByToken("SYRONIA_SKIN_ARTICOWBOY_NAME", "Cowboy");
        }

        /// <summary>
        /// Hook body for SkinDef.Awake that never calls orig. While it is installed, SkinDef
        /// instances created by CreateInstance skip their Awake logic.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {

        }

        private static void BodyCatalogInit()
        {
            // Awake is looked up as a non-public instance method. Public binding flags would not
            // find it.
            MethodInfo SkinDefAwake = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            HookEndpointManager.Add(SkinDefAwake, (Action<Action<SkinDef>, SkinDef>)Nothing);

            AddMercBodyMercCowboySkin();
            AddMageBodyArtiCowboySkin();

            // Removing with a delegate over the same static method undoes the detour, so SkinDefs
            // created after this point run Awake normally.
            HookEndpointManager.Remove(SkinDefAwake, (Action<Action<SkinDef>, SkinDef>)Nothing);
        }

        /// <summary>
        /// Builds one SkinDef on the Merc model and appends it to that model's skin list and to the
        /// catalog's skin table for the body.
        /// </summary>
        private static void AddMercBodyMercCowboySkin()
        {
            string bodyName = "MercBody";
            string skinName = "MercCowboy";

            try
            {
                GameObject body = BodyCatalog.FindBodyPrefab(bodyName);

                ModelLocator modelLocator = body.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                // Passing true includes inactive renderers, so the indices 3 and 4 used below
                // refer to positions in that full list.
                Renderer[] modelRenderers = model.GetComponentsInChildren<Renderer>(true);

                SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
                skinDef.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\CowboySkins\Icons\MercCowboyIcon.png");
                skinDef.name = skinName;
                skinDef.nameToken = "SYRONIA_SKIN_MERCCOWBOY_NAME";
                skinDef.rootObject = model;

                // Empty arrays rather than null give the skin no base skins, activations, minion
                // or projectile replacements.
                skinDef.baseSkins = Array.Empty<SkinDef>();
                skinDef.unlockableDef = null;
                skinDef.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                // Each renderer info sets the default material for one renderer. The renderers
                // match those in meshReplacements, so each renderer gets both its new material and
                // its new mesh.
                skinDef.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Cowboy/Merc Material.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = modelRenderers[3]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Cowboy/SwordMaterial.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = modelRenderers[4]
                    }
                };
                // The meshes are loaded by backslash-separated bundle paths. The materials above
                // use forward-slash paths.
                skinDef.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\CowboySkins\Meshes\MercMesh.mesh"),
                        renderer = modelRenderers[3]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\CowboySkins\Meshes\MercSwordMesh.mesh"),
                        renderer = modelRenderers[4]
                    }
                };
                skinDef.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                skinDef.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

                // Array.Resize allocates a new array, so the controller field holds a new
                // reference. For example, 3 existing skins become 4, and the new skin lands at
                // index 3.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skinDef;

                // Stores the resized array in the catalog's entry for this body's index.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // Logs the skin and body names, then the exception itself. The caller goes on to
                // the next builder either way.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// Follows the same steps as the Merc builder, but on the Mage body with renderers 7 and 6.
        /// </summary>
        private static void AddMageBodyArtiCowboySkin()
        {
            string bodyName = "MageBody";
            string skinName = "ArtiCowboy";

            try
            {
                GameObject body = BodyCatalog.FindBodyPrefab(bodyName);

                ModelLocator modelLocator = body.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                Renderer[] modelRenderers = model.GetComponentsInChildren<Renderer>(true);

                SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
                skinDef.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\CowboySkins\Icons\ArtiCowboyIcon.png");
                skinDef.name = skinName;
                skinDef.nameToken = "SYRONIA_SKIN_ARTICOWBOY_NAME";
                skinDef.rootObject = model;

                skinDef.baseSkins = Array.Empty<SkinDef>();
                skinDef.unlockableDef = null;
                skinDef.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                // Both renderers share one material and have shadow casting turned off.
                skinDef.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Cowboy/ArtiCowboy.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = false,
                        renderer = modelRenderers[7]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Cowboy/ArtiCowboy.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = false,
                        renderer = modelRenderers[6]
                    }
                };
                skinDef.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        // Index 7 gets the body mesh and index 6 the cape mesh. These pairings
                        // match the renderer infos above.
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\CowboySkins\Meshes\MageMesh.mesh"),
                        renderer = modelRenderers[7]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\CowboySkins\Meshes\MageCapeMesh.mesh"),
                        renderer = modelRenderers[6]
                    }
                };
                skinDef.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                skinDef.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

                // Same resize-and-append as for Merc, so an existing skin list of length n becomes
                // n + 1, with the new skin last.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skinDef;

                // The catalog entry is replaced by the controller's new array, so both refer to
                // the list containing the new skin.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // Failures are logged the same way as in the Merc builder, naming the skin and
                // body.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
    }
}
