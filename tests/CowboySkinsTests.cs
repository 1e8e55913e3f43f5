/*
 * Drives the example's Game setup under xUnit and checks what the plug-in leaves: bundled
 * materials on the game's shader, skin names in the loaded language, a Cowboy skin appended to
 * each body, a failing skin logged without stopping the other, and two network-registration
 * attributes. Each test calls Game.Start again over the static state that earlier tests left, such
 * as loaded bundles, so checks read the newest bundle or the bodies made in that test.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

namespace CowboySkins.Tests
{
    // One class: the game and the plug-in keep static state, so these tests must not run in parallel.
    public class CowboySkinsTests
    {
        [Fact]
        public void AwakeMovesBundledMaterialsOntoGameShader()
        {
            Game.Start(Game.MakeBody("MercBody", 8), Game.MakeBody("MageBody", 8));

            // Bundles from earlier tests stay loaded, in load order, so Last() is the newest.
            AssetBundle bundle = AssetBundle.GetAllLoadedAssetBundles().Last();
            Assert.All(Game.BundledMaterialPaths, path => Assert.Same(Game.StandardShader, bundle.LoadAsset<Material>(path).shader));
        }

        [Fact]
        public void LoadedLanguageNamesBothSkinsAndKeepsItsOwnStrings()
        {
            Language language = Game.Start(Game.MakeBody("MercBody", 8), Game.MakeBody("MageBody", 8));

            Assert.Equal("Cowboy", language.GetLocalizedStringByToken("SYRONIA_SKIN_MERCCOWBOY_NAME"));
            Assert.Equal("Cowboy", language.GetLocalizedStringByToken("SYRONIA_SKIN_ARTICOWBOY_NAME"));
            Assert.Equal("Mercenary", language.GetLocalizedStringByToken("MERC_BODY_NAME"));
        }

        /// <summary>
        /// Each entry pairs rendererInfos[k] with meshReplacements[k]: for MercBody, "3 Merc
        /// Material On 3 MercMesh" is renderer 3 with material Merc Material casting shadows, whose
        /// mesh becomes MercMesh.
        /// </summary>
        [Theory]
        [InlineData("MercBody", "MercCowboy", "SYRONIA_SKIN_MERCCOWBOY_NAME", "MercCowboyIcon",
            "3 Merc Material On 3 MercMesh, 4 SwordMaterial On 4 MercSwordMesh")]
        [InlineData("MageBody", "ArtiCowboy", "SYRONIA_SKIN_ARTICOWBOY_NAME", "ArtiCowboyIcon",
            "7 ArtiCowboy Off 7 MageMesh, 6 ArtiCowboy Off 6 MageCapeMesh")]
        public void CatalogReadyAddsCowboySkinLast(string bodyName, string skinName, string nameToken, string iconName, string renderers)
        {
            GameObject[] bodies = { Game.MakeBody("MercBody", 8), Game.MakeBody("MageBody", 8) };
            Game.Start(bodies);

            GameObject body = bodies.Single(b => b.name == bodyName);
            GameObject model = body.GetComponent<ModelLocator>().modelTransform.gameObject;
            Renderer[] modelRenderers = model.GetComponentsInChildren<Renderer>(true);
            SkinDef[] skins = model.GetComponent<ModelSkinController>().skins;
            SkinDef skin = skins.Last();
            // The default skin from MakeBody plus the new one, and the catalog must hold this very
            // array, not a copy.
            Assert.Equal(2, skins.Length);
            Assert.Same(skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)]);
            Assert.Equal((skinName, nameToken, iconName, model), (skin.name, skin.nameToken, skin.icon.name, skin.rootObject));
            Assert.All(skin.rendererInfos, info => Assert.Same(Game.StandardShader, info.defaultMaterial.shader));
            // Zip pairs entries by position and stops at the shorter array.
            Assert.Equal(renderers, string.Join(", ", skin.rendererInfos.Zip(skin.meshReplacements, (info, replacement) =>
                $"{Array.IndexOf(modelRenderers, info.renderer)} {info.defaultMaterial.name} {info.defaultShadowCastingMode} " +
                $"{Array.IndexOf(modelRenderers, replacement.renderer)} {replacement.mesh.name}")));

            // The hook that kept SkinDef.Awake from running on the new skin is gone again.
            Assert.Throws<ArgumentNullException>(() => ScriptableObject.CreateInstance<SkinDef>());
        }

        [Fact]
        public void SkinThatFailsIsLoggedAndOtherSkinIsStillAdded()
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // ManualLogSource writes straight to Console, so the log is captured here and the old
            // writer is restored in finally.
            Console.SetOut(log);
            try
            {
                // Four renderers, while the Merc skin uses renderer 4 in the theory data; this add
                // is expected to fail with IndexOutOfRangeException while MageBody, started
                // alongside, still gets its skin.
                GameObject shortMerc = Game.MakeBody("MercBody", 4);
                GameObject mage = Game.MakeBody("MageBody", 8);
                Game.Start(shortMerc, mage);
                GameObject merc = Game.MakeBody("MercBody", 8);
                // This Start replaces the whole catalog with merc alone, so FindBodyPrefab gives
                // null for MageBody; the ArtiCowboy failure with a NullReferenceException is
                // expected from this run.
                Game.Start(merc);

                Assert.Equal(new[] { "skinMercBodyDefault" }, SkinNames(shortMerc));
                Assert.Equal("ArtiCowboy", SkinNames(mage).Last());
                Assert.Equal("MercCowboy", SkinNames(merc).Last());
                // The level is padded to 7 characters: Warning fills them, and Error gets two
                // spaces.
                Assert.Contains("[Warning:CowboySkins] Failed to add \"MercCowboy\" skin to \"MercBody\"", log.ToString());
                Assert.Contains("[Error  :CowboySkins] System.IndexOutOfRangeException", log.ToString());
                Assert.Contains("[Warning:CowboySkins] Failed to add \"ArtiCowboy\" skin to \"MageBody\"", log.ToString());
                Assert.Contains("[Error  :CowboySkins] System.NullReferenceException", log.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void AssemblyCarriesBothManualNetworkRegistrationAttributes()
        {
            Assert.True(typeof(CowboySkinsPlugin).Assembly.IsDefined(typeof(R2API.Utils.ManualNetworkRegistrationAttribute), false));
            Assert.True(typeof(CowboySkinsPlugin).Assembly.IsDefined(typeof(EnigmaticThunder.Util.ManualNetworkRegistrationAttribute), false));
        }

        private static string[] SkinNames(GameObject body)
        {
            return body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins
                .Select(skin => skin.name)
                .ToArray();
        }
    }
}
