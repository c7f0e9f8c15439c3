/*
 * End-to-end tests that run the plug-in as a player would: Host.Start, a spawned smelter prefab,
 * then chat commands, wheel clicks and key presses, with results checked in the config file,
 * particle gradients, renderer property blocks and lights. The mouse coordinates are fixed screen
 * positions, so these tests depend on where the wheel draws its controls. Flame, Ash and Lamp are
 * the untinted colours expected back after a restore or while the plug-in is off.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SmelterGrateFire.Tests
{
    /// <summary>One test for each job of the plug-in, from its start to its artwork.</summary>
    public class JobTests : Host
    {
        /// <summary>
        /// Ash carries an alpha of 0.8, so checks against it also cover alpha; Lamp is the Point
        /// light's untinted colour.
        /// </summary>
        static readonly Color Flame = new Color(1f, 0.6f, 0.2f), Ash = new Color(1f, 0.55f, 0.2f, 0.8f), Lamp = new Color(1f, 0.62f, 0.3f);

        [Fact]
        public void Start_binds_the_setting_adds_the_chooser_and_patches()
        {
            Start();
            Assert.NotNull(Chooser);
            Assert.Null(Chooser.Selection);
            Assert.True(Harmony.HasAnyPatches(Plugin.Id));
        }

        [Fact]
        public void Start_on_a_headless_device_does_nothing()
        {
            // Host.Dispose sets the device back to Vulkan, so this does not carry into later
            // tests.
            SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Null;
            Start();
            Assert.Null(Chooser);
            Assert.False(Harmony.HasAnyPatches(Plugin.Id));
            Assert.Null(Find(Prefabs.Spawn("smelter"), "_enabled", Plugin.Marker));
        }

        [Fact]
        public void Rear_flames_are_added_once_behind_the_fire()
        {
            Start();
            GameObject smelter = Prefabs.Spawn("smelter");
            Transform root = Find(smelter, "_enabled", Plugin.Marker);
            // The rear flames sit at the position of flare (3), moved 0.2 along x and 0.12 down.
            Assert.Equal(Find(smelter, "_enabled", "flare (3)").localPosition + new Vector3(0.2f, -0.12f, 0f), root.localPosition);
            Assert.Equal("flame", Get<ParticleSystemRenderer>(root.gameObject, "flames").sharedMaterial.name);
            Assert.True(root.gameObject.activeInHierarchy);
            Assert.NotNull(smelter.GetComponent<ColorVisual>());
            Assert.NotNull(Get<SmelterLightColor>(smelter, "_enabled"));

            // A second AddVisual on the same smelter must not add a second marker.
            Plugin.AddVisual(smelter.GetComponent<Smelter>());
            Assert.Single(smelter.GetComponentsInChildren<Transform>(true), t => t.name == Plugin.Marker);
        }

        [Fact]
        public void Chat_command_opens_the_wheel_and_is_not_sent()
        {
            Start();
            Type("hello");
            // Case and surrounding spaces are ignored, and the command text never reaches
            // Chat.m_sent, unlike the plain message.
            Type("  /SmelterColor ");
            Assert.True(Chooser.IsOpen);
            Assert.Equal(new[] { "hello" }, Chat.m_sent);

            Chooser.Close();
            // Without a local player the command no longer opens the wheel.
            UnityEngine.Object.Destroy(Player.m_localPlayer.gameObject);
            Type("/smeltercolor");
            Assert.False(Chooser.IsOpen);
        }

        [Fact]
        public void Choose_and_apply_saves_and_recolours_every_smelter()
        {
            Start();
            GameObject smelter = Prefabs.Spawn("smelter");
            Type("/smeltercolor");
            // A drag and two clicks on the wheel end with #0D0000 applied; flames, ash, the ember
            // emission and both lights take it as is, while smoke (#040000) and the ember base
            // colour (#0C0000) come out darker.
            Drag(230, 328, 349, 328);
            Click(450, 410);
            Click(637, 552);

            Assert.False(Chooser.IsOpen);
            Assert.Contains("FlameColor = #0D0000", File.ReadAllLines(ConfigPath));
            Assert.Equal("#0D0000", Hex(FirstKey(smelter, "_enabled", "flames (1)")));
            Assert.Equal("#0D0000", Hex(FirstKey(smelter, "_enabled", Plugin.Marker, "flames")));
            Assert.Equal("#040000", Hex(FirstKey(smelter, "_enabled", "smoke (1)")));
            var ash = Get<ParticleSystem>(smelter, "_enabled", "flare");
            // Both the particles already emitted and the start colour for new ones are checked, so
            // live ash changes colour as well.
            var live = new ParticleSystem.Particle[ash.particleCount];
            ash.GetParticles(live);
            Assert.All(live.Select(p => p.startColor).Append(ash.main.startColor.color), c => Assert.Equal("#0D0000", Hex(c)));
            Assert.Equal("#0C0000", Hex(Ember(smelter, "_Color")));
            Assert.Equal("#0D0000", Hex(Ember(smelter, "_EmissionColor")));
            Assert.Equal("#0D0000", Hex(LightColor(smelter)));
            Assert.Equal("#0D0000", Hex(LightColor(smelter, "Point light (1)")));
        }

        [Fact]
        public void Vanilla_clears_the_setting_and_restores_the_original_look()
        {
            Start("#00FF00");
            GameObject smelter = Prefabs.Spawn("smelter");
            Type("/smeltercolor");
            Click(163, 552);

            // Vanilla saves an empty value rather than dropping the key, and the ember property
            // block ends empty instead of holding the original colours.
            Assert.Contains("FlameColor = ", File.ReadAllLines(ConfigPath));
            Assert.Equal(Flame, FirstKey(smelter, "_enabled", "flames"));
            Assert.Equal(Ash, Get<ParticleSystem>(smelter, "_enabled", "flare (2)").main.startColor.color);
            var block = new MaterialPropertyBlock(); Get<MeshRenderer>(smelter, "_enabled", "Cube (1)").GetPropertyBlock(block);
            Assert.True(block.isEmpty);
            Assert.Equal(Lamp, LightColor(smelter));
        }

        [Theory]
        [InlineData("Cancel")]
        [InlineData("x")]
        [InlineData("Escape")]
        [InlineData("scene")]
        [InlineData("player")]
        public void Closing_without_a_choice_saves_nothing(string how)
        {
            Start();
            Type("/smeltercolor");
            // A colour is picked first, so each route below closes with an unapplied choice; since
            // Start wrote no file, any save would create one.
            Click(349, 328);
            switch (how)
            {
                case "Cancel": Click(400, 552); break;
                case "x": Click(734, 124); break;
                case "Escape": Press(KeyCode.Escape); break;
                case "scene": SceneManager.LoadScene("other"); break;
                case "player": UnityEngine.Object.Destroy(Player.m_localPlayer.gameObject); EngineLoop.Frame(); break;
            }
            Assert.False(Chooser.IsOpen);
            Assert.False(File.Exists(ConfigPath));
        }

        [Fact]
        public void Input_is_held_while_the_wheel_is_open_and_one_frame_after()
        {
            Start();
            Type("/smeltercolor");
            // While the wheel is open the chat reports focus, player input is held and the cursor
            // is freed, and Return sends nothing.
            Assert.True(Chat.HasFocus());
            Assert.False(Player.m_localPlayer.TakeInput());
            Assert.Equal(CursorLockMode.None, ZCursor.LockState);
            Assert.True(ZCursor.Visible);
            Chat.m_input.text = "hello";
            Press(KeyCode.Return);
            Assert.Empty(Chat.m_sent);

            Press(KeyCode.Escape);
            Assert.False(Chooser.IsOpen);
            // Input stays held for the first frame after closing and is released on the second,
            // and the Escape that closed the wheel has not opened the menu.
            EngineLoop.Frame();
            Assert.False(Player.m_localPlayer.TakeInput());
            EngineLoop.Frame();
            Assert.False(Menu.IsVisible());
            Assert.True(Player.m_localPlayer.TakeInput());
            Assert.Equal(CursorLockMode.Locked, ZCursor.LockState);
            Assert.Empty(Chat.m_sent);
        }

        [Fact]
        public void Loading_effects_with_a_valid_view_get_the_tint()
        {
            Start("#00FF00");
            foreach (string name in new[] { "vfx_smelter_addfuel", "vfx_smelter_addore" })
            {
                GameObject effect = Prefabs.Spawn(name);
                // Each effect's smoke takes a darker #006600 while fire and cinders take the saved
                // #00FF00; a ghost spawn keeps its own #FFB24C.
                Assert.Equal(new[] { "#006600", "#00FF00", "#00FF00" }, new[] { "smoke", "fire", "cinders" }.Select(n => Hex(FirstKey(effect, n))));
            }
            Assert.Equal("#FFB24C", Hex(FirstKey(Prefabs.Spawn("vfx_smelter_addore", ghost: true), "fire")));
        }

        [Fact]
        public void Saved_colour_applies_as_smelters_wake()
        {
            Start("#0000FF");
            GameObject smelter = Prefabs.Spawn("smelter");
            // No wheel is opened: the saved colour is applied as soon as the smelter is spawned.
            Assert.Equal(new Color(0, 0, 1), FirstKey(smelter, "_enabled", "flames (2)"));
            Assert.Equal(new Color(0, 0, 1), LightColor(smelter));
        }

        [Fact]
        public void Lights_follow_the_game()
        {
            Start("#FF0000");
            GameObject smelter = Prefabs.Spawn("smelter");
            Transform old = Find(smelter, "_enabled", "Point light");
            old.name = "old light";
            // The replacement takes the name Point light and is tinted without any frame being
            // run, while the renamed old light keeps Lamp.
            var light = new GameObject("Point light").AddComponent<Light>();
            light.type = LightType.Point; light.color = Lamp;
            light.gameObject.AddComponent<LightFlicker>(); light.gameObject.AddComponent<LightLod>();
            light.transform.SetParent(Find(smelter, "_enabled"), false);

            Assert.Equal(Lamp, old.GetComponent<Light>().color);
            Assert.Equal(new Color(1, 0, 0), light.color);
        }

        [Fact]
        public void Plugin_off_on_and_unloaded()
        {
            Start("#FF0000");
            GameObject smelter = Prefabs.Spawn("smelter");
            Type("/smeltercolor");

            // Disabling closes the wheel and restores the lamp, enabling reapplies the saved red,
            // and destroying the plug-in restores again, removes the chooser and unpatches.
            Plugin.enabled = false;
            Assert.False(Chooser.IsOpen);
            Assert.Equal(Lamp, LightColor(smelter));
            Plugin.enabled = true;
            Assert.Equal(new Color(1, 0, 0), LightColor(smelter));

            UnityEngine.Object.Destroy(Plugin);
            Assert.Equal(Lamp, LightColor(smelter));
            Assert.Null(Resources.FindObjectsOfTypeAll<ColorChooser>().FirstOrDefault());
            Assert.False(Harmony.HasAnyPatches(Plugin.Id));
        }

        [Fact]
        public void Wheel_skin_loads_the_seven_images()
        {
            Start();
            Type("/smeltercolor");
            // Only presence is checked: each of the seven sizes must appear among all loaded
            // textures, in any order.
            var sizes = Resources.FindObjectsOfTypeAll<Texture2D>().Select(t => (t.width, t.height)).ToList();
            Assert.All(new[] { (800, 640), (2160, 540), (350, 330), (1960, 768), (2144, 672), (1520, 520), (1952, 568) }, s => Assert.Contains(s, sizes));
        }
    }
}
