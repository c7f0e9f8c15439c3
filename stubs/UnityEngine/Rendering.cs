// Stand-in for the Unity engine (UnityEngine.dll), not the engine: textures, materials, renderers,
// lights and particle systems hold their state; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum LightType { Spot, Directional, Point }
    public enum GradientMode { Blend, Fixed }
    public enum ParticleSystemGradientMode { Color, Gradient }

    public static class SystemInfo
    {
        /// <summary>
        /// Settable here and starting as Vulkan; in Unity this property is read-only and reports
        /// the device actually in use.
        /// </summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.Vulkan;
    }

    public sealed class Texture2D : Object
    {
        internal byte[] pixels;
        /// <summary>
        /// The format and mipChain arguments are ignored: every texture stores four bytes per
        /// pixel, while Unity sizes storage by the format and can add mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }
        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public static Texture2D whiteTexture { get; } = Solid();

        internal void Resize(int w, int h) { width = w; height = h; pixels = new byte[w * h * 4]; }
        public void SetPixel(int x, int y, Color c)
        {
            int i = (y * width + x) * 4;
            pixels[i] = (byte)ColorUtility.Byte(c.r); pixels[i + 1] = (byte)ColorUtility.Byte(c.g); pixels[i + 2] = (byte)ColorUtility.Byte(c.b); pixels[i + 3] = (byte)ColorUtility.Byte(c.a);
        }
        /// <summary>
        /// Empty in this stub; Unity's Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        static Texture2D Solid() { var t = new Texture2D(1, 1, TextureFormat.RGBA32, false); t.SetPixel(0, 0, Color.white); return t; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name yields a shader, created and cached on first lookup; Unity's Shader.Find
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => Known.TryGetValue(name, out var s) ? s : Known[name] = new Shader { name = name };
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        /// <summary>
        /// True only for colours set earlier through SetColor; Unity answers from the properties
        /// the shader declares.
        /// </summary>
        public bool HasProperty(string property) => colors.ContainsKey(property);
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : default;
        public void SetColor(string property, Color c) => colors[property] = c;
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public bool isEmpty => colors.Count == 0;
        public bool HasColor(string property) => colors.ContainsKey(property);
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : default;
        public void SetColor(string property, Color c) => colors[property] = c;
    }

    public class Renderer : Component
    {
        // Replaced, never changed in place, so a copied renderer may share it.
        Dictionary<string, Color> block = new Dictionary<string, Color>();
        public Material sharedMaterial { get; set; }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.colors = new Dictionary<string, Color>(block); }
        /// <summary>Null clears the override.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = new Dictionary<string, Color>(properties?.colors ?? new Dictionary<string, Color>()); }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class Light : Component
    {
        public Color color { get; set; }
        public LightType type { get; set; }
    }

    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public sealed class Gradient
    {
        GradientColorKey[] colors = new GradientColorKey[0];
        GradientAlphaKey[] alphas = new GradientAlphaKey[0];
        public GradientMode mode { get; set; }
        public GradientColorKey[] colorKeys => (GradientColorKey[])colors.Clone();
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])alphas.Clone();
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { colors = (GradientColorKey[])colorKeys.Clone(); alphas = (GradientAlphaKey[])alphaKeys.Clone(); }
    }

    public sealed class ParticleSystem : Component
    {
        MinMaxGradient start = Color.white, overLifetime = Color.white;
        Transform space;
        // Colour over lifetime, collision, trigger, lights and sub-emitters.
        bool[] on = new bool[5];
        List<Particle> particles = new List<Particle>();

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public ToggleModule collision => new ToggleModule(this, 1);
        public ToggleModule trigger => new ToggleModule(this, 2);
        public ToggleModule lights => new ToggleModule(this, 3);
        public ToggleModule subEmitters => new ToggleModule(this, 4);
        public int particleCount => particles.Count;

        public void Emit(int count) { for (int i = 0; i < count; i++) particles.Add(new Particle { startColor = start.color }); }
        public int GetParticles(Particle[] dest) { int n = Math.Min(dest.Length, particles.Count); particles.CopyTo(0, dest, 0, n); return n; }
        public void SetParticles(Particle[] source, int size) { particles = source.Take(size).ToList(); }
        internal override Component Copy()
        {
            var c = (ParticleSystem)base.Copy();
            c.on = (bool[])on.Clone(); c.particles = new List<Particle>();
            return c;
        }

        // As in the engine, a module is a view: its setters write through to the system.
        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public MinMaxGradient startColor { get => s.start; set => s.start = value; }
            public Transform customSimulationSpace { get => s.space; set => s.space = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.on[0]; set => s.on[0] = value; }
            public MinMaxGradient color { get => s.overLifetime; set => s.overLifetime = value; }
        }

        public struct ToggleModule
        {
            readonly ParticleSystem s; readonly int index;
            internal ToggleModule(ParticleSystem s, int index) { this.s = s; this.index = index; }
            public bool enabled { get => s.on[index]; set => s.on[index] = value; }
        }

        public struct Particle { public Color startColor { get; set; } }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Vulkan, Null }
}
