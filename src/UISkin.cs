/*
 * Loads the UI's embedded PNG artwork into textures and draws IMGUI elements with them:
 * sub-regions of a texture, horizontally three-sliced frames, pressable buttons and bitmap text
 * from a font atlas. The constructor decodes every image up front through a reflected LoadImage
 * delegate. Each texture is recorded so Dispose can destroy all of them. Text positions each
 * character from a fixed glyph table and an optional kerning map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace SmelterGrateFire
{
    internal sealed class UISkin : IDisposable
    {
        private delegate bool ImageLoader(Texture2D texture, byte[] bytes, bool unreadable);
        /// <summary>
        /// The delegate is bound once via reflection to ImageConversion.LoadImage. Because
        /// Type.GetType throws on a missing type, a failure surfaces when UISkin is first used.
        /// </summary>
        private static readonly ImageLoader LoadPng = (ImageLoader)Delegate.CreateDelegate(typeof(ImageLoader), Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule", true).GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) }));
        private readonly Texture2D atlas;
        /// <summary>
        /// Each texture is added before decoding, so the list owns it whether or not the decode
        /// succeeds.
        /// </summary>
        private readonly List<Texture2D> textures = new List<Texture2D>();
        internal readonly Texture2D Panel, Title, Ring, Buttons, Slider, PreviewFrame;

        /// <summary>
        /// The constructor throws on the first missing, truncated or undecodable image. The font
        /// atlas has no public field and is used only by Text.
        /// </summary>
        internal UISkin()
        {
            Panel = Load("SmelterGrateFire-Panel-Concept.png");
            Title = Load("SmelterGrateFire-Title-Art-Original.png");
            Ring = Load("SmelterGrateFire-Wheel-Frame.png");
            Buttons = Load("SmelterGrateFire-Button-States.png");
            Slider = Load("SmelterGrateFire-Slider-Concept.png");
            atlas = Load("font-atlas.png");
            PreviewFrame = Load("SmelterGrateFire-Color-Preview-Frame.png");
        }

        private Texture2D Load(string name)
        {
            // Resources are looked up under the "SmelterGrateFire.UI." prefix plus the file name.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("SmelterGrateFire.UI." + name))
            {
                if (s == null) throw new InvalidOperationException("Missing embedded UI artwork: " + name);
                // The checked cast throws OverflowException for a stream longer than int.MaxValue
                // instead of wrapping to a bad length.
                byte[] bytes = new byte[checked((int)s.Length)];
                int total = 0;
                // Stream.Read may return fewer bytes than requested, so reading repeats until the
                // buffer is full. A zero return before that means the data ended early.
                while (total < bytes.Length)
                {
                    int read = s.Read(bytes, total, bytes.Length - total);
                    if (read == 0) throw new InvalidOperationException("Incomplete embedded artwork");
                    total += read;
                }
                // The 2x2 size is only a placeholder, because LoadImage resizes the texture.
                // HideAndDontSave keeps it out of scene saving and unloading, which is why Dispose
                // destroys it explicitly.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
                textures.Add(texture);
                // Passing true marks the texture non-readable, so its pixels cannot be read back
                // on the CPU after upload.
                if (!LoadPng(texture, bytes, true)) throw new InvalidOperationException("Invalid embedded artwork: " + name);
                return texture;
            }
        }

        internal static void Region(Texture2D texture, Rect target, Rect source)
        {
            // Source rectangles are in pixels from the top-left, while texture coordinates start
            // at the bottom-left. For example, in a 2048-pixel-tall texture a source at y 33 with
            // height 236 maps to v = 1 - 269/2048 ≈ 0.869.
            GUI.DrawTextureWithTexCoords(target, texture, new Rect(source.x / texture.width, 1f - (source.y + source.height) / texture.height, source.width / texture.width, source.height / texture.height), true);
        }

        internal static void Slice(Texture2D texture, Rect target, Rect source, float cap)
        {
            // The caps are scaled by the height ratio so they keep their aspect, and only the
            // middle stretches. For example, source height 236, cap 210 and target height 59 give
            // 210 × 59 / 236 = 52.5 pixels per cap.
            float left = cap * target.height / source.height;
            Region(texture, new Rect(target.x, target.y, left, target.height), new Rect(source.x, source.y, cap, source.height));
            Region(texture, new Rect(target.x + left, target.y, target.width - 2f * left, target.height), new Rect(source.x + cap, source.y, source.width - 2f * cap, source.height));
            Region(texture, new Rect(target.xMax - left, target.y, left, target.height), new Rect(source.xMax - cap, source.y, cap, source.height));
        }

        internal bool Button(Rect rect, string text)
        {
            // The control ID is hinted by the label's hash, so the same button keeps the same ID
            // across repaint and input events.
            int control = GUIUtility.GetControlID(text.GetHashCode(), FocusType.Passive, rect);
            Event current = Event.current;
            bool contains = rect.Contains(current.mousePosition);
            bool pressed = GUIUtility.hotControl == control;
            bool clicked = false;
            // A left press inside the button captures hot control and consumes the event.
            if (current.type == EventType.MouseDown && current.button == 0 && contains) { GUIUtility.hotControl = control; pressed = true; current.Use(); }
            else if (current.type == EventType.MouseUp && pressed) { GUIUtility.hotControl = 0; clicked = contains; pressed = false; current.Use(); }
            // Only the source row changes with state: pressed, hovered or idle. All three share
            // the same width, height and cap.
            Slice(Buttons, rect, new Rect(33, pressed ? 526 : contains ? 282 : 33, 1920, 236), 210);
            Text(text, rect, 24f, contains ? Color.white : new Color(0.96f, 0.81f, 0.49f));
            return clicked;
        }
        /// <summary>
        /// Each entry holds a character code, its atlas x and y, its width and height, left and top
        /// offsets, and advance. Characters not listed are skipped when measuring and drawing.
        /// </summary>
        private static readonly Glyph[] Glyphs = { new Glyph(32, 4, 4, 19, 0, 0, 0, 19), new Glyph(33, 100, 4, 16, 47, 0, -46, 16), new Glyph(34, 196, 4, 25, 46, 0, -46, 25), new Glyph(39, 292, 4, 14, 46, 0, -46, 14), new Glyph(40, 388, 4, 23, 60, 0, -50, 23), new Glyph(41, 484, 4, 22, 60, 0, -50, 22), new Glyph(43, 580, 4, 36, 30, 0, -30, 36), new Glyph(44, 676, 4, 15, 17, 0, -7, 15), new Glyph(45, 772, 4, 27, 21, 0, -21, 27), new Glyph(46, 868, 4, 14, 8, 0, -7, 14), new Glyph(47, 964, 4, 29, 55, 0, -49, 29), new Glyph(48, 1060, 4, 35, 46, 0, -45, 35), new Glyph(49, 1156, 4, 28, 46, 0, -45, 28), new Glyph(50, 1252, 4, 34, 45, 0, -45, 34), new Glyph(51, 1348, 4, 35, 46, 0, -45, 35), new Glyph(52, 1444, 4, 36, 47, 0, -46, 36), new Glyph(53, 4, 100, 33, 45, 0, -44, 33), new Glyph(54, 100, 100, 35, 46, 0, -45, 35), new Glyph(55, 196, 100, 34, 44, 0, -44, 34), new Glyph(56, 292, 100, 35, 46, 0, -45, 35), new Glyph(57, 388, 100, 35, 46, 0, -45, 35), new Glyph(58, 484, 100, 14, 30, 0, -29, 14), new Glyph(59, 580, 100, 15, 39, 0, -29, 15), new Glyph(61, 676, 100, 36, 23, 0, -23, 36), new Glyph(63, 772, 100, 31, 46, 0, -45, 31), new Glyph(65, 868, 100, 46, 48, 0, -47, 46), new Glyph(66, 964, 100, 44, 45, 0, -45, 44), new Glyph(67, 1060, 100, 43, 48, 0, -47, 43), new Glyph(68, 1156, 100, 47, 45, 0, -45, 47), new Glyph(69, 1252, 100, 42, 49, 0, -47, 42), new Glyph(70, 1348, 100, 40, 48, 0, -47, 40), new Glyph(71, 1444, 100, 47, 48, 0, -47, 47), new Glyph(72, 4, 196, 48, 47, 0, -46, 48), new Glyph(73, 100, 196, 19, 46, 0, -46, 19), new Glyph(74, 196, 196, 31, 53, 0, -46, 31), new Glyph(75, 292, 196, 47, 47, 0, -47, 47), new Glyph(76, 388, 196, 40, 48, 0, -46, 40), new Glyph(77, 484, 196, 59, 47, 0, -46, 59), new Glyph(78, 580, 196, 50, 48, 0, -46, 50), new Glyph(79, 676, 196, 49, 47, 0, -46, 49), new Glyph(80, 772, 196, 42, 46, 0, -45, 42), new Glyph(81, 868, 196, 52, 57, 0, -46, 52), new Glyph(82, 964, 196, 48, 46, 0, -45, 47), new Glyph(83, 1060, 196, 43, 49, 0, -48, 43), new Glyph(84, 1156, 196, 47, 48, 0, -47, 47), new Glyph(85, 1252, 196, 48, 47, 0, -46, 48), new Glyph(86, 1348, 196, 46, 47, 0, -46, 46), new Glyph(87, 1444, 196, 65, 47, 0, -46, 65), new Glyph(88, 4, 292, 47, 46, 0, -46, 47), new Glyph(89, 100, 292, 47, 46, 0, -45, 47), new Glyph(90, 196, 292, 44, 49, 0, -47, 44), new Glyph(91, 292, 292, 22, 57, 0, -49, 22), new Glyph(92, 388, 292, 29, 55, 0, -49, 29), new Glyph(93, 484, 292, 22, 57, 0, -49, 22), new Glyph(95, 580, 292, 37, 9, 0, 0, 37), new Glyph(97, 676, 292, 35, 32, 0, -31, 35), new Glyph(98, 772, 292, 34, 47, 0, -46, 34), new Glyph(99, 868, 292, 31, 32, 0, -31, 31), new Glyph(100, 964, 292, 35, 47, 0, -46, 35), new Glyph(101, 1060, 292, 31, 32, 0, -31, 31), new Glyph(102, 1156, 292, 24, 48, 0, -47, 24), new Glyph(103, 1252, 292, 35, 45, 0, -32, 35), new Glyph(104, 1348, 292, 32, 47, 0, -46, 32), new Glyph(105, 1444, 292, 16, 43, 0, -43, 16), new Glyph(106, 4, 388, 17, 56, 0, -43, 17), new Glyph(107, 100, 388, 33, 46, 0, -46, 33), new Glyph(108, 196, 388, 16, 47, 0, -47, 16), new Glyph(109, 292, 388, 50, 32, 0, -31, 50), new Glyph(110, 388, 388, 32, 32, 0, -31, 32), new Glyph(111, 484, 388, 32, 32, 0, -31, 32), new Glyph(112, 580, 388, 34, 44, 0, -31, 34), new Glyph(113, 676, 388, 35, 44, 0, -31, 35), new Glyph(114, 772, 388, 25, 32, 0, -31, 25), new Glyph(115, 868, 388, 27, 32, 0, -31, 27), new Glyph(116, 964, 388, 21, 42, 0, -41, 21), new Glyph(117, 1060, 388, 32, 32, 0, -31, 32), new Glyph(118, 1156, 388, 32, 31, 0, -30, 32), new Glyph(119, 1252, 388, 47, 31, 0, -30, 47), new Glyph(120, 1348, 388, 31, 30, 0, -30, 31), new Glyph(121, 1444, 388, 32, 43, 0, -30, 32), new Glyph(122, 4, 484, 30, 30, 0, -30, 30) };
        /// <summary>
        /// Keys combine the previous and current character as previous*128+c. A missing pair reads
        /// as zero through TryGetValue.
        /// </summary>
        private static readonly Dictionary<int, float> Kern = new Dictionary<int, float>();

        internal void Text(string text, Rect rect, float size, Color color, bool centered = true)
        {
            // Metrics are scaled by size/64. At size 24 the multiplier is 0.375, so an advance of
            // 32 moves 12 pixels.
            float multiplier = size / 64f; float width = 0f; int previous = 0;
            foreach (char c in text) { Glyph g = Find(c); if (g != null) { Kern.TryGetValue(previous * 128 + c, out float k); width += (g.Advance + k) * multiplier; previous = c; } }
            // The first pass measures the width for centering. The baseline sits 0.34 × size below
            // the rectangle's center, which is 8.16 pixels at size 24.
            float x = rect.x + (centered ? (rect.width - width) / 2f : 0f), y = rect.center.y + size * 0.34f; previous = 0;
            // GUI.color tints every atlas region drawn below and is restored afterward, so later
            // IMGUI drawing is unaffected.
            Color prior = GUI.color; GUI.color = color;
            // Glyphs with zero width or height still advance the pen but draw nothing.
            foreach (char c in text) { Glyph g = Find(c); if (g == null) continue; Kern.TryGetValue(previous * 128 + c, out float k); x += k * multiplier; if (g.W > 0 && g.H > 0) Region(atlas, new Rect(x + g.Left * multiplier, y + g.Top * multiplier, g.W * multiplier, g.H * multiplier), new Rect(g.X, g.Y, g.W, g.H)); x += g.Advance * multiplier; previous = c; }
            GUI.color = prior;
        }
        /// <summary>
        /// A linear scan that returns the first matching code, or null when none matches.
        /// </summary>
        private static Glyph Find(char c) { foreach (Glyph g in Glyphs) if (g.Code == c) return g; return null; }
        private sealed class Glyph { internal readonly int Code, X, Y, W, H, Left, Top; internal readonly float Advance; internal Glyph(int code, int x, int y, int w, int h, int left, int top, float advance) { Code = code; X = x; Y = y; W = w; H = h; Left = left; Top = top; Advance = advance; } }
        public void Dispose()
        {
            // Clearing the list afterward makes a second Dispose do nothing.
            foreach (Texture2D texture in textures)
                if (texture != null) UnityEngine.Object.Destroy(texture);
            textures.Clear();
        }
    }
}
