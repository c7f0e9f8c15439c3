/*
 * A BepInEx plugin that adds a second flame to each regular smelter and tints its lights and
 * loading effects with a color the user picks. The Harmony postfix on Smelter.Awake calls
 * AddVisual. AddVisual clones one particle child of the smelter's "_enabled" object into a new
 * marked object near a rear anchor, then attaches ColorVisual and SmelterLightColor. The postfix
 * on ZNetView.Awake tints the fuel and ore effects. Both patches do nothing while the static
 * instance is null. OnEnable and OnDisable walk SmelterLightColor.Live to reapply or restore the
 * tints.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Linq;
using UnityEngine;

namespace SmelterGrateFire
{
    [BepInPlugin(Id, "Smelter Grate Fire", "0.3.1")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The same Id serves as the plugin's identifier and the Harmony id, so UnpatchAll(Id)
        /// removes only the patches made here.
        /// </summary>
        public const string Id = "local.smeltergratefire";
        /// <summary>
        /// A child with this name under "_enabled" means the clone already exists, so AddVisual
        /// does not build a second one and only reattaches the color components.
        /// </summary>
        public const string Marker = "SmelterGrateFire_RearFlames";
        private Harmony harmony;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy. The patches check it, so they stay inert when
        /// Awake returned early or after teardown.
        /// </summary>
        private static Plugin instance;
        private bool warned;

        internal static bool IsActive { get { return instance != null && instance.isActiveAndEnabled; } }
        internal static Color? SelectedColor { get { return ColorChooser.Instance?.Selection; } }
        private void Awake()
        {
            // Without a graphics device, such as in batch mode, nothing is set up: instance stays
            // null and no patches are applied.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
            instance = this;
            gameObject.AddComponent<ColorChooser>().Initialize(Config.Bind("Visuals", "FlameColor", "", "Client-local regular smelter flame color (#RRGGBB). Empty restores vanilla. Use /smeltercolor in chat."));
            harmony = new Harmony(Id);
            harmony.PatchAll(typeof(Plugin).Assembly);
        }

        private void OnEnable()
        {
            // Each loop iterates a snapshot, so callbacks fired by enabling or restoring a
            // component cannot change the set being enumerated.
            foreach (SmelterLightColor item in SmelterLightColor.Live.ToArray()) if (item != null) { item.enabled = true; item.Refresh(SelectedColor); }
        }
        private void OnDisable()
        {
            GetComponent<ColorChooser>()?.Close();
            foreach (SmelterLightColor item in SmelterLightColor.Live.ToArray()) if (item != null) item.RestoreAll();
        }

        private void OnDestroy()
        {
            // Tints are restored before unpatching and clearing the instance. Disabling the
            // components afterward runs their own RestoreAll, which finds nothing left to undo.
            OnDisable(); harmony?.UnpatchAll(Id); if (instance == this) instance = null;
            foreach (SmelterLightColor item in SmelterLightColor.Live.ToArray()) if (item != null) item.enabled = false;
            ColorChooser chooser = GetComponent<ColorChooser>();
            if (chooser != null) Destroy(chooser);
        }

        private void Warn(string message)
        {
            // Only the first warning in the plugin's lifetime is logged. Later problems are
            // silent.
            if (warned) return;
            warned = true; Logger.LogWarning(message);
        }

        /// <summary>
        /// Existing components are reused, so calling this repeatedly for the same smelter adds
        /// nothing twice.
        /// </summary>
        private static void AttachColor(Smelter smelter, GameObject enabled)
        {
            (smelter.GetComponent<ColorVisual>() ?? smelter.gameObject.AddComponent<ColorVisual>()).Initialize(enabled);
            (enabled.GetComponent<SmelterLightColor>() ?? enabled.AddComponent<SmelterLightColor>()).Initialize(smelter);
        }

        /// <summary>
        /// Accepts only a leaf object with exactly a Transform, a ParticleSystem and a
        /// ParticleSystemRenderer. It rejects collision, triggers, lights, sub-emitters and a
        /// custom simulation space, so the clone renders particles and references no other
        /// transform.
        /// </summary>
        private static bool Safe(Transform source)
        {
            if (source.childCount != 0) return false;
            Component[] components = source.GetComponents<Component>();
            if (components.Length != 3 || components.Any(c => c == null || !(c is Transform) && !(c is ParticleSystem) && !(c is ParticleSystemRenderer))) return false;
            ParticleSystem ps = source.GetComponent<ParticleSystem>(); return ps != null && source.GetComponent<ParticleSystemRenderer>() != null && !ps.collision.enabled && !ps.trigger.enabled && !ps.lights.enabled && !ps.subEmitters.enabled && ps.main.customSimulationSpace == null;
        }

        [HarmonyPatch(typeof(Smelter), "Awake")]
        private static class Setup
        {
            [HarmonyPostfix]
            private static void Postfix(Smelter __instance)
            {
                if (instance == null) return;
                // Any exception is caught here, so a failed setup never propagates out of
                // Smelter.Awake.
                try { AddVisual(__instance); } catch (Exception e) { instance.Warn("Visual setup skipped: " + e.Message); }
            }
        }

        [HarmonyPatch(typeof(ZNetView), "Awake")]
        private static class LoadingEffect
        {
            [HarmonyPostfix]
            private static void Postfix(ZNetView __instance)
            {
                // Only clones of the two smelter effect prefabs with a valid network view are
                // tinted.
                if (instance == null || (__instance.name != "vfx_smelter_addfuel(Clone)" && __instance.name != "vfx_smelter_addore(Clone)") || !__instance.IsValid()) return;
                try { (__instance.GetComponent<ColorVisual>() ?? __instance.gameObject.AddComponent<ColorVisual>()).InitializeTransient(); } catch (Exception e) { instance.Warn("Loading-effect tint skipped: " + e.Message); }
            }
        }

        public static void AddVisual(Smelter smelter)
        {
            // Exactly two object names are accepted, and the piece name must also match, so other
            // smelting stations are left alone.
            if (smelter == null || (smelter.name != "smelter" && smelter.name != "smelter(Clone)") ||
                smelter.m_name != "$piece_smelter") return;
            ZNetView netView = smelter.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid()) return;
            GameObject enabled = smelter.m_enabledObject;
            // The enabled object must be a direct child named "_enabled".
            if (enabled == null || enabled.name != "_enabled" || enabled.transform.parent != smelter.transform) return;
            if (enabled.transform.Find(Marker) != null) { AttachColor(smelter, enabled); return; }
            Transform source = enabled.transform.Find("flames (1)");
            Transform rear = enabled.transform.Find("flare (3)");
            if (source == null || rear == null || !Safe(source))
            { instance?.Warn("Expected safe smelter flame source or rear anchor is absent; leaving the smelter unchanged."); return; }

            // The root starts inactive, so the cloned particle system stays inactive until it has
            // been placed.
            GameObject root = new GameObject(Marker);
            root.SetActive(false);
            try
            {
                root.transform.SetParent(enabled.transform, false);
                root.transform.localPosition = rear.localPosition + new Vector3(0.2f, -0.12f, 0f);
                GameObject clone = Instantiate(source.gameObject, root.transform, false);
                // The clone sits at the root's origin, so the rear offset is carried entirely by
                // the root.
                clone.name = "flames"; clone.transform.localPosition = Vector3.zero; clone.transform.localRotation = source.localRotation; clone.transform.localScale = source.localScale;
                root.SetActive(true);
                AttachColor(smelter, enabled);
            }
            catch { UnityEngine.Object.Destroy(root); throw; }
        }
    }
}
