/*
 * Shows a color wheel and brightness slider, opened by typing "/smeltercolor" into chat, and
 * stores the choice as "#" plus six hex digits in a BepInEx config entry. Initialize must run
 * first: it publishes the static Instance and keeps the config entry that Selection, Open and
 * Commit read. While the window is open, OnGUI draws it and edits hue, saturation and value. Apply
 * and Vanilla save the config and push the new Selection to every live ColorVisual and
 * SmelterLightColor. The Harmony patches read BlocksInput, so chat, menu, player and mouse-capture
 * input are held back while the window is open and for one frame after it closes.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SmelterGrateFire
{
    public sealed class ColorChooser : MonoBehaviour
    {
        /// <summary>
        /// Set by Initialize. OnDestroy clears it only if it still points at this component, so a
        /// newer instance is never cleared by an older one.
        /// </summary>
        internal static ColorChooser Instance;
        readonly Color gold = new Color(0.89f, 0.74f, 0.43f);
        /// <summary>
        /// An empty value means no custom color. Selection then returns null and the visuals fall
        /// back to their originals.
        /// </summary>
        ConfigEntry<string> saved;
        bool opened;
        /// <summary>
        /// Handle of the scene that was active at Open. Update closes the window once the active
        /// scene differs.
        /// </summary>
        int scene;
        /// <summary>
        /// HSV components, each kept in 0..1. Open overwrites them from the saved color, so the
        /// initial 1s only matter before the first Open.
        /// </summary>
        float hue, saturation = 1, value = 1;
        Texture2D wheel, marker;
        UISkin skin;
        GUIStyle labelStyle, buttonStyle;
        /// <summary>
        /// Frame on which the window last closed. The start value of -10 keeps BlocksInput false on
        /// frames 0 and after until a real close happens.
        /// </summary>
        int closeFrame = -10;
        public bool IsOpen => opened;
        /// <summary>
        /// Stays true for one frame after closing. For example, closing on frame 500 blocks frames
        /// 500 and 501, so the click or Escape that closed the window does not also reach the game.
        /// </summary>
        internal static bool BlocksInput => Instance != null && (Instance.opened || Time.frameCount <= Instance.closeFrame + 1);

        internal void Initialize(ConfigEntry<string> config) {
            Instance = this;
            saved = config;
            SceneManager.activeSceneChanged += SceneChanged;
        }

        /// <summary>
        /// Parsed again on every read. Both an empty value and an unparsable value give null.
        /// </summary>
        internal Color? Selection => string.IsNullOrEmpty(saved.Value)
            ? null
            : ColorUtility.TryParseHtmlString(saved.Value, out var c) ? c : null;

        void SceneChanged(Scene previous, Scene next) { Close(); }

        void Update()
        {
            if (!opened) return;
            // Closes the window when the local player is gone, when the scene changed since Open,
            // or when Escape is pressed.
            if (Player.m_localPlayer == null || SceneManager.GetActiveScene().handle != scene || ZInput.GetKeyDown(KeyCode.Escape, true)) Close();
        }

        public void Open() {
            // Repeated calls are ignored, and a local player is required. The HSV values are
            // seeded from the saved color, or from a fixed default when nothing valid is saved.
            if (opened || Player.m_localPlayer == null) return;
            var c = Selection ?? new Color(1f, 0.45f, 0.08f);
            Color.RGBToHSV(c, out hue, out saturation, out value);
            scene = SceneManager.GetActiveScene().handle;
            opened = true;
        }

        public void Close() {
            if (!opened) return;
            // Clearing hotControl drops any wheel or slider drag that was in progress, so a later
            // Open does not resume it.
            opened = false; closeFrame = Time.frameCount; GUIUtility.hotControl = 0;
        }

        /// <summary>
        /// Hue wraps around, so 1.25 becomes 0.25. Saturation and value are clamped to 0..1.
        /// </summary>
        public void Choose(float h, float s, float v) { hue = Mathf.Repeat(h, 1f); saturation = Mathf.Clamp01(s); value = Mathf.Clamp01(v); }
        /// <summary>
        /// ToHtmlStringRGB drops alpha, so the saved text is always "#" plus six hex digits.
        /// </summary>
        public void Apply() { Commit("#" + ColorUtility.ToHtmlStringRGB(Color.HSVToRGB(hue, saturation, value))); Close(); }
        /// <summary>
        /// Saving an empty string makes Selection null, which ColorVisual.Apply treats as restoring
        /// the recorded originals.
        /// </summary>
        public void ResetVanilla() { Commit(""); Close(); }

        void Commit(string text) {
            saved.Value = text; saved.ConfigFile.Save();
            // ToArray takes a snapshot, so the sets can change during the callbacks. The null
            // check skips destroyed objects that are still listed.
            foreach (var visual in ColorVisual.Live.ToArray()) if (visual != null) visual.Apply(Selection);
            foreach (var light in SmelterLightColor.Live.ToArray()) if (light != null) light.Refresh(Selection);
        }

        /// <summary>
        /// Makes a 1x1 texture. Because of HideAndDontSave the engine won't unload it, so OnDestroy
        /// destroys it explicitly.
        /// </summary>
        static Texture2D Solid(Color c) {
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            t.SetPixel(0, 0, c); t.Apply(); return t;
        }

        /// <summary>
        /// Built lazily on the first OnGUI pass, because GUI.skin can only be read inside OnGUI. If
        /// no font name contains "Averia", the label's default font is kept.
        /// </summary>
        void Styles() {
            if (skin != null) return;
            skin = new UISkin(); marker = Solid(Color.white);
            var font = Resources.FindObjectsOfTypeAll<Font>().FirstOrDefault(f =>
                f.name.IndexOf("Averia", StringComparison.OrdinalIgnoreCase) >= 0);
            labelStyle = new GUIStyle(GUI.skin.label) { fontSize = 17, wordWrap = true };
            labelStyle.normal.textColor = new Color(0.92f, 0.89f, 0.81f);
            buttonStyle = new GUIStyle(labelStyle) { fontSize = 24, alignment = TextAnchor.MiddleCenter };
            buttonStyle.normal.textColor = gold;
            buttonStyle.hover.textColor = Color.white;
            if (font != null) { labelStyle.font = font; buttonStyle.font = font; }
            wheel = new Texture2D(256, 256, TextureFormat.RGBA32, false) {
                hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Bilinear
            };
            // Each pixel's angle around the center gives its hue, and its distance divided by 126
            // gives saturation, with value fixed at 1. Texture rows count upward, so on screen hue
            // runs counterclockwise.
            for (var y = 0; y < 256; y++) for (var x = 0; x < 256; x++) {
                var dx = (x - 127.5f) / 126f; var dy = (y - 127.5f) / 126f;
                var radius = Mathf.Sqrt(dx * dx + dy * dy);
                var c = Color.HSVToRGB(Mathf.Repeat(Mathf.Atan2(dy, dx) / (2f * Mathf.PI), 1f), Mathf.Clamp01(radius), 1f);
                // Alpha fades across about one pixel at the rim: radius 1 gives 0, and radius 1 -
                // 1/126 gives 1.
                c.a = Mathf.Clamp01((1f - radius) * 126f);
                wheel.SetPixel(x, y, c);
            }
            wheel.Apply();
        }

        void OnGUI() {
            if (!opened) return;
            Styles();
            var oldMatrix = GUI.matrix; var oldColor = GUI.color; var oldDepth = GUI.depth;
            // Fits the 800x640 layout inside the screen with a 20 px margin and never enlarges it.
            // For example, 1024x600 gives min(1.23, 0.875) = 0.875, while 1920x1080 stays at 1.
            var scale = Mathf.Min(1f, Mathf.Min((Screen.width - 40) / 800f, (Screen.height - 40) / 640f));
            // Translates by half the leftover space so the scaled panel is centered.
            GUI.matrix = Matrix4x4.TRS(new Vector3((Screen.width - 800f * scale) / 2f, (Screen.height - 640f * scale) / 2f, 0),
                Quaternion.identity, new Vector3(scale, scale, 1));
            GUI.depth = -100;
            // The finally block restores matrix, color and depth even if drawing throws.
            try {
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(0, 0, 800, 640), skin.Panel);
            UISkin.Region(skin.Title, new Rect(216 - 20, 20 + 15, 348 + 60, 36 + 34), new Rect(19, 162, 2137, 368));
            if (GUI.Button(new Rect(800 - 54 - 28, 90 + 18, 32, 32), "x", buttonStyle)) Close();
            GUI.Label(new Rect(95, 120, 610, 30), "All regular smelters  |  Visible only to you", labelStyle);

            var wheelRect = new Rect(110, 178 + 30, 240, 240);
            GUI.DrawTexture(wheelRect, wheel);
            GUI.DrawTexture(new Rect(105 - 50, 165, 350, 330), skin.Ring);
            var e = Event.current; var p = Event.current.mousePosition;
            // The control ID is claimed on every pass so it stays the same across event types.
            // Holding hotControl lets a drag continue outside the wheel.
            var wheelControl = GUIUtility.GetControlID(21325, FocusType.Passive, wheelRect);
            if (e.type == EventType.MouseDown && e.button == 0 && wheelRect.Contains(p)) { GUIUtility.hotControl = wheelControl; Pick(p, wheelRect); e.Use(); }
            if (e.type == EventType.MouseDrag && GUIUtility.hotControl == wheelControl) { Pick(p, wheelRect); e.Use(); }
            if (e.type == EventType.MouseUp && GUIUtility.hotControl == wheelControl) { GUIUtility.hotControl = 0; e.Use(); }
            // Puts the marker at the hue angle, at saturation times 118 px from the center. Screen
            // y is subtracted to match Pick's flipped y.
            var a = hue * 2f * Mathf.PI;
            var mx = wheelRect.center.x + Mathf.Cos(a) * saturation * 118f;
            var my = wheelRect.center.y - Mathf.Sin(a) * saturation * 118f;
            GUI.color = Color.black; GUI.DrawTexture(new Rect(mx - 5, my - 5, 10, 10), marker);
            GUI.color = Color.white; GUI.DrawTexture(new Rect(mx - 3, my - 3, 6, 6), marker);

            var chosen = Color.HSVToRGB(hue, saturation, value);
            skin.Text("Selected color", new Rect(395 + 50, 190, 275, 32), 28, gold, false);
            // The swatch shows the current unapplied color, drawn under the frame that follows.
            GUI.color = chosen; GUI.DrawTexture(new Rect(474.5f, 224 + 27, 240 - 24, 60 - 27), Texture2D.whiteTexture);
            GUI.color = Color.white;
            UISkin.Slice(skin.PreviewFrame, new Rect(395 + 50, 237, 275, 60), new Rect(35, 201, 1913, 361), 320);
            GUI.Label(new Rect(395 + 50, 304, 275, 28), "#" + ColorUtility.ToHtmlStringRGB(chosen), labelStyle);

            skin.Text("Brightness", new Rect(395 + 50, 347, 275, 32), 28, gold, false);
            var slider = new Rect(395 + 50, 377 + 11, 275, 44);
            var sliderControl = GUIUtility.GetControlID(21326, FocusType.Passive, slider);
            // Maps the mouse x between x+18 and xMax-18 to a value between 0.05 and 1, and
            // InverseLerp clamps anything beyond the ends. For example, the midpoint 582.5 gives t
            // = 0.5, so value is 0.525.
            if (e.type == EventType.MouseDown && e.button == 0 && slider.Contains(p)) { GUIUtility.hotControl = sliderControl; value = Mathf.Lerp(.05f, 1f, Mathf.InverseLerp(slider.x + 18, slider.xMax - 18, p.x)); e.Use(); }
            if (e.type == EventType.MouseDrag && GUIUtility.hotControl == sliderControl) { value = Mathf.Lerp(.05f, 1f, Mathf.InverseLerp(slider.x + 18, slider.xMax - 18, p.x)); e.Use(); }
            if (e.type == EventType.MouseUp && GUIUtility.hotControl == sliderControl) { GUIUtility.hotControl = 0; e.Use(); }
            UISkin.Slice(skin.Slider, new Rect(395 + 50, 389 + 10, 275, 23), new Rect(33, 111, 2107, 178), 220);
            // The inverse of the slider mapping, placing the knob at the current value.
            var knob = Mathf.Lerp(slider.x + 18, slider.xMax - 18, Mathf.InverseLerp(.05f, 1f, value));
            UISkin.Region(skin.Slider, new Rect(knob - 10, 377 + 11, 20, 44), new Rect(1005, 315, 165, 350));
            GUI.Label(new Rect(395 + 50, 449, 280, 53), "Choose a color, then Apply.\nCancel keeps your current color.", labelStyle);

            if (skin.Button(new Rect(48, 530, 230, 44), "Vanilla")) ResetVanilla();
            // Cancel only closes, without Commit, so the edits are discarded. The next Open seeds
            // the values again from Selection.
            if (skin.Button(new Rect(285, 530, 230, 44), "Cancel")) Close();
            if (skin.Button(new Rect(522, 530, 230, 44), "Apply")) Apply();
            } finally { GUI.matrix = oldMatrix; GUI.color = oldColor; GUI.depth = oldDepth; }
        }

        /// <summary>
        /// Angle uses -d.y because screen y grows downward. Saturation is distance over 0.492 times
        /// the width, which is 118.08 px on the 240 px wheel. A point 59 px right of center gives
        /// hue 0 and saturation of about 0.5, and points past the rim clamp to 1.
        /// </summary>
        void Pick(Vector2 p, Rect r) {
            var d = p - r.center;
            hue = Mathf.Repeat(Mathf.Atan2(-d.y, d.x) / (2f * Mathf.PI), 1f);
            saturation = Mathf.Clamp01(d.magnitude / (r.width * 0.492f));
        }

        /// <summary>
        /// Closes first so hotControl is released, then unsubscribes, disposes the skin and
        /// destroys both generated textures.
        /// </summary>
        void OnDestroy() {
            Close();
            SceneManager.activeSceneChanged -= SceneChanged;
            if (Instance == this) Instance = null;
            skin?.Dispose(); skin = null;
            foreach (var t in new[] { wheel, marker }) if (t != null) Destroy(t);
        }

        /// <summary>
        /// Intercepts chat text equal to "/smeltercolor", trimmed and compared case-insensitively,
        /// and returns false so Chat.InputText is skipped for it.
        /// </summary>
        [HarmonyPatch(typeof(Chat), "InputText")]
        static class ChatCommand
        {
            [HarmonyPrefix]
            static bool Prefix(Chat __instance) {
                if (Instance == null || !string.Equals(__instance.m_input.text.Trim(), "/smeltercolor", StringComparison.OrdinalIgnoreCase)) return true;
                Instance.Open(); return false;
            }
        }

        /// <summary>
        /// While BlocksInput holds, Chat.HasFocus reports true, Chat.Update and Menu.Update are
        /// skipped, and Player.TakeInput reports false.
        /// </summary>
        [HarmonyPatch(typeof(Chat), "HasFocus")]
        static class Focus { [HarmonyPostfix] static void Postfix(ref bool __result) { if (BlocksInput) __result = true; } }
        [HarmonyPatch(typeof(Chat), "Update")]
        static class ChatKeys { [HarmonyPrefix] static bool Prefix() { return !BlocksInput; } }
        [HarmonyPatch(typeof(Player), "TakeInput")]
        static class PlayerInput { [HarmonyPostfix] static void Postfix(ref bool __result) { if (BlocksInput) __result = false; } }
        [HarmonyPatch(typeof(Menu), "Update")]
        static class MenuKeys { [HarmonyPrefix] static bool Prefix() { return !BlocksInput; } }
        /// <summary>
        /// Skips the camera's mouse capture while blocking, and instead unlocks and shows the
        /// cursor so the window can be clicked.
        /// </summary>
        [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
        static class MouseCapture { [HarmonyPrefix] static bool Prefix() { if (!BlocksInput) return true; ZCursor.LockState = CursorLockMode.None; ZCursor.Show(); return false; } }
    }
}
