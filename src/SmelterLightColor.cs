/*
 * Tints the two named point lights under a smelter's enabled object and can undo the tint exactly.
 * Each Entry records a light, its color before tinting, the color applied and whether a tint is in
 * place. Initialize validates the owner and registers the component in Live. Refresh first
 * reconciles the entries with the lights actually present, then restores them or applies the
 * selected color scaled by each light's original brightness. LateUpdate reconciles once per
 * second, and child changes trigger an immediate Refresh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SmelterGrateFire
{
    public sealed class SmelterLightColor : MonoBehaviour
    {
        /// <summary>
        /// The index into this array matches the index into entries.
        /// </summary>
        private static readonly string[] Names = { "Point light", "Point light (1)" };
        /// <summary>
        /// Registered in Initialize and removed in OnDestroy. The plugin iterates it to reapply or
        /// restore every tint.
        /// </summary>
        internal static readonly HashSet<SmelterLightColor> Live = new HashSet<SmelterLightColor>();
        private readonly Entry[] entries = new Entry[Names.Length];
        private Smelter owner;
        private bool initialized;
        private float nextCheck;

        internal void Initialize(Smelter smelter)
        {
            // If the owner fails validation, initialized stays false and the component stays
            // inert, but a later call can retry with another smelter.
            if (initialized) return;
            owner = smelter;
            if (!ValidOwner()) return;
            initialized = true;
            Live.Add(this);
            Refresh(Plugin.SelectedColor);
        }

        private bool ValidOwner()
        {
            return owner != null && gameObject == owner.m_enabledObject &&
                   transform.parent == owner.transform &&
                   (owner.name == "smelter" || owner.name == "smelter(Clone)") &&
                   owner.m_name == "$piece_smelter";
        }

        private Light Find(int index)
        {
            // The owner is rechecked on every lookup, so after a reparent every slot resolves to
            // null and Reconcile restores the lights it held.
            if (!ValidOwner()) return null;
            Transform child = transform.Find(Names[index]);
            if (child == null || child.parent != transform) return null;
            Light candidate = child.GetComponent<Light>();
            // A light counts only if it is a point light that also has LightFlicker and LightLod.
            return candidate != null && candidate.type == LightType.Point &&
                   child.GetComponent<LightFlicker>() != null && child.GetComponent<LightLod>() != null ? candidate : null;
        }

        private bool Reconcile()
        {
            bool changed = false;
            for (int i = 0; i < entries.Length; i++)
            {
                Light light = Find(i);
                Entry entry = entries[i];
                if (entry != null && entry.Light == light && light != null) continue;
                if (entry == null && light == null) continue;
                // The old light is restored before its slot is replaced, so a light that leaves a
                // slot does not keep the tint.
                if (entry != null) Restore(entry);
                entries[i] = light == null ? null : new Entry { Light = light, Original = light.color };
                changed = true;
            }
            // Returns true when any slot gained, lost or switched a light.
            return changed;
        }

        internal void Refresh(Color? selected)
        {
            if (!initialized) return;
            Reconcile();
            // A disabled component or an inactive plugin forces the restore path even when a color
            // is selected.
            if (!isActiveAndEnabled || !Plugin.IsActive) selected = null;
            for (int i = 0; i < entries.Length; i++)
            {
                Entry entry = entries[i];
                if (entry == null || entry.Light == null) continue;
                if (!selected.HasValue)
                {
                    Restore(entry);
                    continue;
                }
                // The original is captured again only when untinted, so color changes made between
                // tints become the new baseline.
                if (!entry.Touched) entry.Original = entry.Light.color;
                Color target = selected.Value;
                // The brightest channel keeps the light's intensity. For example, original (0.8,
                // 0.4, 0.1, 1) and selected (0, 0.5, 1) give intensity 0.8 and applied (0, 0.4,
                // 0.8, 1).
                float intensity = Mathf.Max(entry.Original.r, Mathf.Max(entry.Original.g, entry.Original.b));
                entry.Applied = new Color(target.r * intensity, target.g * intensity, target.b * intensity, entry.Original.a);
                entry.Light.color = entry.Applied;
                entry.Touched = true;
            }
        }

        private static void Restore(Entry entry)
        {
            // Writes the original back only if the light still shows the applied color, so a color
            // set by something else afterward is kept.
            if (entry.Touched && entry.Light != null && entry.Light.color.Equals(entry.Applied)) entry.Light.color = entry.Original;
            entry.Touched = false;
        }

        internal void RestoreAll()
        {
            foreach (Entry entry in entries) if (entry != null) Restore(entry);
        }

        private void OnEnable() { if (initialized) Refresh(Plugin.SelectedColor); }
        private void OnDisable() { RestoreAll(); }
        private void OnDestroy() { RestoreAll(); Live.Remove(this); }
        private void OnTransformChildrenChanged() { if (initialized) Refresh(Plugin.SelectedColor); }
        private void LateUpdate()
        {
            if (!initialized || Time.unscaledTime < nextCheck) return;
            // Unscaled time keeps the one-second recheck running while the game's time scale is
            // changed.
            nextCheck = Time.unscaledTime + 1f;
            if (Reconcile()) Refresh(Plugin.SelectedColor);
        }

        private sealed class Entry
        {
            internal Light Light;
            internal Color Original;
            internal Color Applied;
            internal bool Touched;
        }
    }
}
