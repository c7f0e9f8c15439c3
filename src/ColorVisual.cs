/*
 * Recolors a smelter's fire effects by tinting recorded original colors toward the selected color
 * while keeping each original's brightness. Initialize or InitializeTransient, whichever runs
 * first, records the matching particle systems and ember renderers, adds the component to Live,
 * and applies Plugin.SelectedColor. After that, ColorChooser.Commit calls Apply on every live
 * instance. Apply(null) restores what was recorded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SmelterGrateFire
{
    public sealed class ColorVisual : MonoBehaviour
    {
        /// <summary>
        /// Guards both initializers, so a second call cannot record targets twice.
        /// </summary>
        bool initialized;
        readonly List<Ember> embers = new List<Ember>();
        readonly List<Target> targets = new List<Target>();

        /// <summary>
        /// Holds either a color-over-lifetime gradient snapshot (OverLifetime true) or a single
        /// start color.
        /// </summary>
        sealed class Target
        {
            public ParticleSystem System;
            public bool OverLifetime;
            public GradientColorKey[] Colors;
            public GradientAlphaKey[] Alphas;
            public GradientMode Mode;
            public Color Start;
        }

        /// <summary>
        /// Keeps the renderer's original property block and its base and emission colors, for both
        /// restoring and tinting.
        /// </summary>
        sealed class Ember
        {
            public Renderer Renderer;
            public MaterialPropertyBlock Original;
            public Color Color;
            public Color Emission;
        }

        internal static readonly HashSet<ColorVisual> Live = new HashSet<ColorVisual>();

        /// <summary>
        /// Matches are made on the exact system name, material name and shader name. Anything else
        /// is left untouched.
        /// </summary>
        internal void Initialize(GameObject enabled) {
            if (initialized) return;
            initialized = true;
            foreach (var system in enabled.GetComponentsInChildren<ParticleSystem>(true)) {
                var material = system.GetComponent<ParticleSystemRenderer>()?.sharedMaterial;
                if (material == null) continue;
                var flame = (system.name == "flames" || system.name == "flames (1)" || system.name == "flames (2)")
                    && material.name == "flame" && material.shader.name == "Legacy Shaders/Particles/Additive";
                var smoke = system.name == "smoke (1)" && system.transform.parent == enabled.transform
                    && material.name == "fog" && material.shader.name == "Lux Lit Particles/ Bumped";
                var ash = (system.name == "flare" || system.name == "flare (1)" || system.name == "flare (2)" || system.name == "flare (3)")
                    && material.name == "light_glow" && material.shader.name == "Legacy Shaders/Particles/Alpha Blended";
                // Flames and smoke are recorded only when color over lifetime is enabled in plain
                // Gradient mode. Ash is recorded only when color over lifetime is disabled and the
                // start color is a single color.
                if ((flame || smoke) && system.colorOverLifetime.enabled
                    && system.colorOverLifetime.color.mode == ParticleSystemGradientMode.Gradient) {
                    var gradient = system.colorOverLifetime.color.gradient;
                    targets.Add(new Target { System = system, OverLifetime = true, Colors = gradient.colorKeys, Alphas = gradient.alphaKeys, Mode = gradient.mode });
                } else if (ash && !system.colorOverLifetime.enabled
                    && system.main.startColor.mode == ParticleSystemGradientMode.Color) {
                    targets.Add(new Target { System = system, OverLifetime = false, Start = system.main.startColor.color });
                }
            }
            foreach (var renderer in enabled.GetComponentsInChildren<MeshRenderer>(true)) {
                var material = renderer.sharedMaterial;
                if (renderer.transform.parent != enabled.transform || (renderer.name != "Cube" && renderer.name != "Cube (1)")
                    || material == null || material.name != "fire_log" || material.shader.name != "Standard"
                    || !material.HasProperty("_Color") || !material.HasProperty("_EmissionColor")) continue;
                // Captures the existing block for restoring. Base colors come from the block's
                // override when there is one, otherwise from the shared material.
                var block = new MaterialPropertyBlock(); renderer.GetPropertyBlock(block);
                embers.Add(new Ember {
                    Renderer = renderer, Original = block,
                    Color = block.HasColor("_Color") ? block.GetColor("_Color") : material.GetColor("_Color"),
                    Emission = block.HasColor("_EmissionColor") ? block.GetColor("_EmissionColor") : material.GetColor("_EmissionColor")
                });
            }
            Live.Add(this);
            Apply(Plugin.SelectedColor);
        }

        /// <summary>
        /// Searches this object's own children and records only gradient-driven smoke, fire and
        /// cinders.
        /// </summary>
        internal void InitializeTransient() {
            if (initialized) return;
            initialized = true;
            foreach (var system in GetComponentsInChildren<ParticleSystem>(true)) {
                var material = system.GetComponent<ParticleSystemRenderer>()?.sharedMaterial;
                if (material == null) continue;
                var effect = (system.name == "smoke" && material.name == "smoke"
                        && material.shader.name == "Lux Lit Particles/ Bumped")
                    || (system.name == "fire" && material.name == "flameball_flipbook_gradient"
                        && material.shader.name == "Custom/Gradient Mapped Particle (Unlit)")
                    || (system.name == "cinders" && material.name == "flame_small"
                        && material.shader.name == "Legacy Shaders/Particles/Additive");
                if (effect && system.colorOverLifetime.enabled
                    && system.colorOverLifetime.color.mode == ParticleSystemGradientMode.Gradient) {
                    var gradient = system.colorOverLifetime.color.gradient;
                    targets.Add(new Target { System = system, OverLifetime = true, Colors = gradient.colorKeys, Alphas = gradient.alphaKeys, Mode = gradient.mode });
                }
            }
            Live.Add(this);
            Apply(Plugin.SelectedColor);
        }

        /// <summary>
        /// Scales the selected color by the original's brightest channel and keeps the original
        /// alpha. For example, original (1, 0.5, 0.2, 0.8) with selected (0, 0, 1) gives (0, 0, 1,
        /// 0.8).
        /// </summary>
        static Color Tint(Color original, Color selected) {
            var intensity = Mathf.Max(original.r, Mathf.Max(original.g, original.b));
            return new Color(selected.r * intensity, selected.g * intensity, selected.b * intensity, original.a);
        }

        internal void Apply(Color? color) {
            foreach (var ember in embers) {
                if (ember.Renderer == null) continue;
                if (color == null) {
                    // An empty original block is passed as null, which removes the override
                    // instead of setting an empty block.
                    ember.Renderer.SetPropertyBlock(ember.Original.isEmpty ? null : ember.Original);
                    continue;
                }
                // Starts from the renderer's current block so its other properties survive, and
                // overwrites only the two colors.
                var block = new MaterialPropertyBlock(); ember.Renderer.GetPropertyBlock(block);
                block.SetColor("_Color", Tint(ember.Color, color.Value));
                block.SetColor("_EmissionColor", Tint(ember.Emission, color.Value));
                ember.Renderer.SetPropertyBlock(block);
            }
            foreach (var target in targets) {
                if (target.System == null) continue;
                if (target.OverLifetime) {
                    var module = target.System.colorOverLifetime;
                    // Tints a clone, so every call derives from the recorded keys and repeated
                    // tints never compound. With null, the untinted clone restores the original.
                    var keys = (GradientColorKey[])target.Colors.Clone();
                    if (color != null) for (var i = 0; i < keys.Length; i++) keys[i].color = Tint(keys[i].color, color.Value);
                    var gradient = new Gradient { mode = target.Mode }; gradient.SetKeys(keys, target.Alphas);
                    module.color = new ParticleSystem.MinMaxGradient(gradient);
                } else {
                    var ash = color == null ? target.Start : Tint(target.Start, color.Value);
                    // A new start color only affects newly spawned particles, so the particles
                    // already alive are updated below.
                    var main = target.System.main; main.startColor = ash;
                    var count = target.System.particleCount;
                    if (count > 0) {
                        var particles = new ParticleSystem.Particle[count];
                        // GetParticles may return fewer than particleCount, so its return value
                        // sets how many are updated and written back.
                        count = target.System.GetParticles(particles);
                        for (var i = 0; i < count; i++) particles[i].startColor = ash;
                        target.System.SetParticles(particles, count);
                    }
                }
            }
        }

        void OnDestroy() { Live.Remove(this); }
    }
}
