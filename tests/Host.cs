/*
 * Per-test host for the xUnit tests: each instance points BepInEx's config path at a fresh
 * temporary directory and redirects console output into Log, so tests can read the saved .cfg file
 * and count logged warnings. Input helpers queue a key or mouse events and run one EngineLoop
 * frame, lookup helpers read colours back from a spawned hierarchy, and Dispose destroys the root
 * objects and undoes the process-wide changes.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using SmelterGrateFire;
using UnityEngine;
using Xunit;

// The plug-in, its stand-ins and Harmony's patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmelterGrateFire.Tests
{
    /// <summary>Does the host's part as example/ does: the loader adds the plug-in, the game its objects.</summary>
    public abstract class Host : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        readonly TextWriter console = Console.Out;
        protected readonly StringWriter Log = new StringWriter();
        protected Plugin Plugin;
        protected Chat Chat;

        protected Host() { Paths.ConfigPath = dir; Console.SetOut(Log); }

        protected string ConfigPath => Path.Combine(dir, Plugin.Id + ".cfg");
        protected ColorChooser Chooser => Plugin.GetComponent<ColorChooser>();

        protected void Start(string saved = null)
        {
            // The file is written before the plug-in is created so the bound setting reads it:
            // Start("#00FF00") writes a Visuals section with FlameColor = #00FF00. With null no
            // file exists, which tests check with File.Exists.
            if (saved != null) File.WriteAllText(ConfigPath, "[Visuals]\nFlameColor = " + saved + "\n");
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            new GameObject("Player").AddComponent<Player>();
            Chat = new GameObject("Chat").AddComponent<Chat>();
            new GameObject("Menu").AddComponent<Menu>();
            new GameObject("GameCamera").AddComponent<GameCamera>();
        }

        protected void Type(string text)
        {
            Chat.m_input.isFocused = true; Chat.m_input.text = text;
            Press(KeyCode.Return);
        }
        protected static void Press(KeyCode key) { ZInput.Press(key); EngineLoop.Frame(); }
        protected static void Click(float x, float y) => EngineLoop.Frame(Mouse(EventType.MouseDown, x, y), Mouse(EventType.MouseUp, x, y));
        protected static void Drag(float x1, float y1, float x2, float y2) =>
            EngineLoop.Frame(Mouse(EventType.MouseDown, x1, y1), Mouse(EventType.MouseDrag, x2, y2), Mouse(EventType.MouseUp, x2, y2));
        static Event Mouse(EventType type, float x, float y) => new Event { type = type, mousePosition = new Vector2(x, y) };

        protected static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);
        /// <summary>
        /// Aggregate walks one child name per step, and t?.Find turns a missing step into null
        /// instead of an exception, so Find(root, "_enabled", "Cube") can also prove absence with
        /// Assert.Null.
        /// </summary>
        protected static Transform Find(GameObject root, params string[] path) => path.Aggregate(root.transform, (t, n) => t?.Find(n));
        protected static T Get<T>(GameObject root, params string[] path) => Find(root, path).GetComponent<T>();
        /// <summary>
        /// Reads the first key of the colour-over-lifetime gradient, so that module must be in
        /// gradient mode; a plain colour leaves gradient null and this throws.
        /// </summary>
        protected static Color FirstKey(GameObject root, params string[] path) => Get<ParticleSystem>(root, path).colorOverLifetime.color.gradient.colorKeys[0].color;
        protected static Color Ember(GameObject smelter, string property)
        {
            var block = new MaterialPropertyBlock(); Get<MeshRenderer>(smelter, "_enabled", "Cube").GetPropertyBlock(block);
            return block.GetColor(property);
        }
        protected static Color LightColor(GameObject smelter, string name = "Point light") => Get<Light>(smelter, "_enabled", name).color;

        public void Dispose()
        {
            // Only root objects are destroyed, their children going with them; the device type is
            // reset because one test sets it to Null.
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>()) if (go.transform.parent == null) UnityEngine.Object.Destroy(go);
            SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Vulkan;
            Console.SetOut(console);
            Directory.Delete(dir, true);
        }
    }
}
