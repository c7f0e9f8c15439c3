/*
 * Narrower tests of the rules the plug-in keeps: which smelters it accepts, how a tint is
 * computed, what a restore puts back, how often new lights are picked up, how choices are clamped,
 * how a bad setting is read and how missing artwork fails. Several call Chooser.Choose, Apply or
 * ResetVanilla directly instead of going through the wheel.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace SmelterGrateFire.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests : Host
    {
        [Theory]
        [InlineData("child", true)]
        [InlineData("component", true)]
        [InlineData("collision", true)]
        [InlineData("trigger", true)]
        [InlineData("lights", true)]
        [InlineData("subEmitters", true)]
        [InlineData("space", true)]
        [InlineData("no flames (1)", true)]
        [InlineData("no flare (3)", true)]
        [InlineData("no _enabled", false)]
        [InlineData("name", false)]
        [InlineData("m_name", false)]
        [InlineData("ghost", false)]
        public void Smelter_that_does_not_match_is_left_unchanged(string change, bool warns)
        {
            // Each change is made to the prefab before Start; AddVisual then runs twice, and the
            // expected single warning shows a rejected smelter is reported once, not per call,
            // while the last four cases are skipped with no warning.
            GameObject smelter = Prefabs.Spawn("smelter", ghost: change == "ghost");
            Transform source = Find(smelter, "_enabled", "flames (1)");
            var system = source.GetComponent<ParticleSystem>();
            // The modules are views, so setting enabled or customSimulationSpace on these local
            // copies changes the system itself.
            var main = system.main; var collision = system.collision; var trigger = system.trigger; var lights = system.lights; var subEmitters = system.subEmitters;
            switch (change)
            {
                case "child": new GameObject("spark").transform.SetParent(source, false); break;
                case "component": source.gameObject.AddComponent<Light>(); break;
                case "collision": collision.enabled = true; break;
                case "trigger": trigger.enabled = true; break;
                case "lights": lights.enabled = true; break;
                case "subEmitters": subEmitters.enabled = true; break;
                case "space": main.customSimulationSpace = smelter.transform; break;
                case "no flames (1)": Object.Destroy(source.gameObject); break;
                case "no flare (3)": Object.Destroy(Find(smelter, "_enabled", "flare (3)").gameObject); break;
                case "no _enabled": Object.Destroy(Find(smelter, "_enabled").gameObject); break;
                case "name": smelter.name = "blastfurnace(Clone)"; break;
                case "m_name": smelter.GetComponent<Smelter>().m_name = "$piece_blastfurnace"; break;
            }
            Start();
            Plugin.AddVisual(smelter.GetComponent<Smelter>());
            Plugin.AddVisual(smelter.GetComponent<Smelter>());

            Assert.Null(smelter.GetComponent<ColorVisual>());
            Assert.Empty(smelter.GetComponentsInChildren<SmelterLightColor>(true));
            Assert.DoesNotContain(smelter.GetComponentsInChildren<Transform>(true), t => t.name == Plugin.Marker);
            Assert.Equal(warns ? 1 : 0, Regex.Matches(Log.ToString(), "Warning").Count);
        }

        [Fact]
        public void Tint_keeps_the_brightest_channel_and_alpha_and_does_not_build_up()
        {
            GameObject smelter = Prefabs.Spawn("smelter");
            Get<Light>(smelter, "_enabled", "Point light (1)").color = new Color(0.2f, 0.4f, 0.8f);
            Start();
            Plugin.AddVisual(smelter.GetComponent<Smelter>());
            // Two rounds are run to show the tint does not build up. Hue 0, saturation 1, value
            // 0.5 is red 0.5; the light's brightest channel 0.8 times 0.5 gives 0.4, or #66, and
            // ash's brightest channel 1 gives 0.5, or #80, with its alpha 0.8 kept.
            for (int i = 0; i < 2; i++) { Chooser.Choose(0f, 1f, 0.5f); Chooser.Apply(); }

            Assert.Equal("#660000", Hex(LightColor(smelter, "Point light (1)")));
            Assert.Equal("#730000", Hex(Ember(smelter, "_Color")));
            Color ash = Get<ParticleSystem>(smelter, "_enabled", "flare (1)").main.startColor.color;
            Assert.Equal("#800000", Hex(ash));
            Assert.Equal(0.8f, ash.a);
        }

        [Fact]
        public void Restore_leaves_a_colour_that_the_game_changed_while_tinted()
        {
            Start("#FF0000");
            GameObject smelter = Prefabs.Spawn("smelter");
            // The game changes this light while it is tinted; ResetVanilla then leaves that blue,
            // while the untouched main light returns to its untinted colour.
            Get<Light>(smelter, "_enabled", "Point light (1)").color = new Color(0, 0, 1);
            Chooser.ResetVanilla();

            Assert.Equal(new Color(0, 0, 1), LightColor(smelter, "Point light (1)"));
            Assert.Equal(new Color(1f, 0.62f, 0.3f), LightColor(smelter));
        }

        [Fact]
        public void A_new_light_is_picked_up_at_most_once_a_second()
        {
            Start("#FF0000");
            GameObject smelter = Prefabs.Spawn("smelter");
            EngineLoop.Frame();
            Object.Destroy(Find(smelter, "_enabled", "Point light (1)").gameObject);
            var light = new GameObject("Point light (1)").AddComponent<Light>();
            light.type = LightType.Point; light.color = Color.white; light.gameObject.AddComponent<LightFlicker>();
            light.transform.SetParent(Find(smelter, "_enabled"), false);
            light.gameObject.AddComponent<LightLod>();

            // A new light under _enabled is not tinted by a plain frame, only after
            // EngineLoop.Frame(1f), matching the once-a-second rule in the test's name.
            EngineLoop.Frame();
            Assert.Equal(Color.white, light.color);
            EngineLoop.Frame(1f);
            Assert.Equal(new Color(1, 0, 0), light.color);
        }

        [Fact]
        public void Choose_wraps_the_hue_and_clamps_saturation_and_value()
        {
            Start();
            // Hue -0.75 wraps to 0.25, and saturation 2 and value 3 clamp to 1, so HSV (0.25, 1,
            // 1) gives red 0.5, green 1, blue 0, saved as #80FF00.
            Chooser.Choose(-0.75f, 2f, 3f);
            Chooser.Apply();
            Assert.Contains("FlameColor = #80FF00", File.ReadAllLines(ConfigPath));
        }

        [Theory]
        [InlineData("")]
        [InlineData("#GG0000")]
        public void Empty_or_unparsable_setting_means_the_vanilla_look(string saved)
        {
            // An empty value and a bad hex both leave no selection, and a spawned smelter keeps
            // its untinted flame colour.
            Start(saved);
            Assert.Null(Chooser.Selection);
            Assert.Equal(new Color(1f, 0.6f, 0.2f), FirstKey(Prefabs.Spawn("smelter"), "_enabled", "flames"));
        }

        [Fact]
        public void Missing_artwork_is_an_error_that_names_it()
        {
            using var skin = new UISkin();
            // Load is non-public, so it is reached by reflection, and Invoke wraps what it throws
            // in a TargetInvocationException; the message is therefore read from the inner
            // exception.
            MethodInfo load = typeof(UISkin).GetMethod("Load", BindingFlags.Instance | BindingFlags.NonPublic);
            var error = Assert.Throws<TargetInvocationException>(() => load.Invoke(skin, new object[] { "missing.png" }));
            Assert.Contains("missing.png", error.InnerException.Message);
        }
    }
}
