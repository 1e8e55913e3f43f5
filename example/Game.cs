// Does the game's and the loader's part around the plug-in, then prints what came back.
using System;
using System.Collections.Generic;
using System.Linq;
using CowboySkins;
using RoR2;
using UnityEngine;

namespace Example
{
    public static class Game
    {
        /// <summary>
        /// Created when Game is first used, which registers it for Shader.Find; the tests require
        /// materials to hold this very instance, not merely a shader with the same name.
        /// </summary>
        public static readonly Shader StandardShader = new Shader("Hopoo Games/Deferred/Standard");

        /// <summary>
        /// Paths in the plug-in's bundle; the stub bundle matches them ignoring case and slash
        /// direction, and names each material after its file, such as "Merc Material".
        /// </summary>
        public static readonly string[] BundledMaterialPaths =
        {
            "Assets/Resources/Cowboy/Merc Material.mat",
            "Assets/Resources/Cowboy/SwordMaterial.mat",
            "Assets/Resources/Cowboy/ArtiCowboy.mat"
        };

        /// <summary>
        /// A body prefab whose model holds a skin controller with the game's default skin, and
        /// the given number of renderers as the model's children.
        /// </summary>
        public static GameObject MakeBody(string bodyName, int rendererCount)
        {
            GameObject model = new GameObject("mdl" + bodyName);
            Renderer[] renderers = new Renderer[rendererCount];
            // Renderer i sits on the i-th child, so GetComponentsInChildren<Renderer> lists the
            // renderers in this order, which the tests' renderer indexes such as 3 or 7 follow.
            for (int i = 0; i < rendererCount; i++)
            {
                GameObject part = new GameObject($"{bodyName}Part{i}");
                model.transform.children.Add(part.transform);
                renderers[i] = part.AddComponent<Renderer>();
            }

            // SetBodyPrefabs finds this controller through the body's ModelLocator; its one
            // default skin gives each renderer a material of its own on StandardShader.
            model.AddComponent<ModelSkinController>().skins = new[]
            {
                new SkinDef
                {
                    name = $"skin{bodyName}Default",
                    nameToken = "SKIN_DEFAULT",
                    rootObject = model,
                    rendererInfos = renderers
                        .Select(renderer => new CharacterModel.RendererInfo { defaultMaterial = new Material { shader = StandardShader }, renderer = renderer })
                        .ToArray(),
                    meshReplacements = Array.Empty<SkinDef.MeshReplacement>()
                }
            };

            GameObject body = new GameObject(bodyName);
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            return body;
        }

        /// <summary>
        /// Fills the body catalog, loads the plug-in as the loader does, makes the catalog
        /// available and loads a language.
        /// </summary>
        public static Language Start(params GameObject[] bodies)
        {
            // The catalog is filled before the plug-in is added and made available after it; since
            // availability is static and stays set, on any later Start a CallWhenAvailable
            // callback runs at once.
            BodyCatalog.SetBodyPrefabs(bodies);
            // AddComponent runs the plug-in's Awake straight away.
            new GameObject("BepInEx_Manager").AddComponent<CowboySkinsPlugin>();
            BodyCatalog.availability.MakeAvailable();

            Language language = new Language(new Dictionary<string, string>
            {
                ["SKIN_DEFAULT"] = "Default",
                ["MERC_BODY_NAME"] = "Mercenary",
                ["MAGE_BODY_NAME"] = "Artificer"
            });
            // LoadStrings empties the table and refills it from these three entries.
            language.LoadStrings();
            return language;
        }

        private static void Main()
        {
            GameObject[] bodies = { MakeBody("MercBody", 8), MakeBody("MageBody", 8) };
            Language language = Start(bodies);

            Console.WriteLine("Bundled materials:");
            // GetAllLoadedAssetBundles lists bundles in load order, so Last() is the one loaded
            // most recently.
            AssetBundle bundle = AssetBundle.GetAllLoadedAssetBundles().Last();
            foreach (string path in BundledMaterialPaths)
            {
                Material material = bundle.LoadAsset<Material>(path);
                Console.WriteLine($"  {material.name}: {material.shader?.name ?? "no shader"}");
            }

            foreach (GameObject body in bodies)
            {
                Console.WriteLine($"{body.name} skins:");
                // FindBodyIndex is the body's position in the array given to SetBodyPrefabs, so
                // here 0 is MercBody and 1 is MageBody.
                foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)])
                {
                    Console.WriteLine($"  {skin.name}: {skin.nameToken} = \"{language.GetLocalizedStringByToken(skin.nameToken)}\"");
                }
            }
        }
    }
}
