// Stand-in for the Unity engine (UnityEngine.dll), not the engine: the immediate-mode GUI and its
// input events. Nothing is drawn, as there is no renderer: drawing calls take their arguments.
using System;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, Repaint, Used }
    public enum FocusType { Passive }
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum KeyCode { None, Return = 13, Escape = 27 }
    public enum CursorLockMode { None, Locked, Confined }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public int button { get; set; }
        /// <summary>In the GUI's own layout space, as GUI.matrix is not applied here.</summary>
        public Vector2 mousePosition { get; set; }
        public void Use() { type = EventType.Used; }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        /// <summary>The same hint and rect give the same ID on every pass; 0 is never given.</summary>
        public static int GetControlID(int hint, FocusType focus, Rect rect) => HashCode.Combine(hint, rect.x, rect.y, rect.width, rect.height) | 1;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public sealed class Font : Object { }

    public sealed class GUIStyleState { public Color textColor { get; set; } }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; wordWrap = other.wordWrap; alignment = other.alignment; font = other.font;
            normal.textColor = other.normal.textColor; hover.textColor = other.hover.textColor;
        }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public TextAnchor alignment { get; set; }
        public Font font { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState hover { get; } = new GUIStyleState();
    }

    public sealed class GUISkin { public GUIStyle label { get; } = new GUIStyle(); }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; }
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static void DrawTexture(Rect position, Texture2D image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture2D image, Rect texCoords, bool alphaBlend) { }
        public static void Label(Rect position, string text, GUIStyle style) { }

        /// <summary>True on a left-button release inside the rect.</summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Event e = Event.current;
            return e.type == EventType.MouseUp && e.button == 0 && position.Contains(e.mousePosition);
        }
    }
}
