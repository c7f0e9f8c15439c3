// The host's part, on the stand-ins of stubs/: does what the loader and the game do, then reads one
// action a line from standard input, runs a frame after it and prints what a player would see.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;

// As the loader does: its object, and the plug-in class found by its attribute.
Type pluginType = Assembly.Load("SmelterGrateFire").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
// AddComponent on an active object runs the plug-in's Awake and OnEnable at once, so they run
// before the player, chat, menu, camera and smelter below exist.
var plugin = (MonoBehaviour)new GameObject("BepInEx_Manager").AddComponent(pluginType);
// The same path the plug-in's base class builds for its config file, so Report can read what the
// plug-in saved.
string configPath = Path.Combine(Paths.ConfigPath, pluginType.GetCustomAttribute<BepInPlugin>().GUID + ".cfg");

// As the game does: a local player, chat, the menu and the camera, and one smelter.
new GameObject("Player").AddComponent<Player>();
Chat chat = new GameObject("Chat").AddComponent<Chat>();
new GameObject("Menu").AddComponent<Menu>();
new GameObject("GameCamera").AddComponent<GameCamera>();
// Report walks this list; a destroyed entry compares equal to null and is skipped there.
var spawned = new List<GameObject> { Prefabs.Spawn("smelter") };
const string Help = "actions: chat TEXT | click X Y | drag X1 Y1 X2 Y2 | key NAME | spawn NAME | scene NAME | plugin off | plugin on";
Console.WriteLine(Help);
// One frame before the first report, so that Update, LateUpdate and OnGUI have each run once.
EngineLoop.Frame();
Report();

string line;
while ((line = Console.ReadLine()) != null)
{
    // At most two parts, the action and the rest, so "drag 1 2 3 4" gives drag and "1 2 3 4"; a
    // blank line gives no words, FirstOrDefault gives null and the default case prints the help.
    string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    string rest = words.Length > 1 ? words[1] : "";
    float[] at = null;
    // A FormatException from the number parsing, or an ArgumentException from Enum.Parse or
    // Prefabs.Spawn, prints the help and skips the report; any other exception ends the loop.
    try
    {
        switch (words.FirstOrDefault())
        {
            // Press marks Return down for the next frame number, which is the frame that Frame
            // runs, so chat's Update sees the key and sends the text.
            case "chat": chat.m_input.isFocused = true; chat.m_input.text = rest; ZInput.Press(KeyCode.Return); EngineLoop.Frame(); break;
            // Down and up at one point; a GUI button reports a press on the up event inside its
            // rect.
            case "click": at = Numbers(rest, 2); EngineLoop.Frame(Mouse(EventType.MouseDown, at[0], at[1]), Mouse(EventType.MouseUp, at[0], at[1])); break;
            case "drag":
                at = Numbers(rest, 4);
                EngineLoop.Frame(Mouse(EventType.MouseDown, at[0], at[1]), Mouse(EventType.MouseDrag, at[2], at[3]), Mouse(EventType.MouseUp, at[2], at[3]));
                break;
            case "key": ZInput.Press(Enum.Parse<KeyCode>(rest)); EngineLoop.Frame(); break;
            case "spawn": spawned.Add(Prefabs.Spawn(rest)); EngineLoop.Frame(); break;
            case "scene" when rest.Length > 0: SceneManager.LoadScene(rest); EngineLoop.Frame(); break;
            case "plugin" when rest == "on" || rest == "off": plugin.enabled = rest == "on"; EngineLoop.Frame(); break;
            // continue skips the report after an unknown or malformed action.
            default: Console.WriteLine(Help); continue;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException) { Console.WriteLine(Help); continue; }
    Report();
}

static float[] Numbers(string text, int count)
{
    float[] numbers = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(float.Parse).ToArray();
    // "click 5" gives one number where two are needed and throws FormatException, which the loop
    // catches.
    return numbers.Length == count ? numbers : throw new FormatException();
}

static Event Mouse(EventType type, float x, float y) => new Event { type = type, button = 0, mousePosition = new Vector2(x, y) };

static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);

// The first key of the colour-over-lifetime gradient, or "-" when the child is missing.
static string Overtime(Transform t) => t == null ? "-" : Hex(t.GetComponent<ParticleSystem>().colorOverLifetime.color.gradient.colorKeys[0].color);

void Report()
{
    // Null when the file or its FlameColor line is missing, which prints as not saved.
    string saved = File.Exists(configPath) ? File.ReadLines(configPath).FirstOrDefault(l => l.StartsWith("FlameColor")) : null;
    Console.WriteLine("wheel: " + (plugin.GetComponent<SmelterGrateFire.ColorChooser>()?.IsOpen == true ? "open" : "closed") + " | saved " + (saved ?? "FlameColor: not saved"));
    foreach (GameObject go in spawned.Where(g => g != null))
    {
        Transform root = go.transform, enabled = root.Find("_enabled");
        // An object without _enabled is one of the effects and is reported by its smoke, fire and
        // cinders.
        if (enabled == null) { Console.WriteLine($"  {go.name}: smoke {Overtime(root.Find("smoke"))}, fire {Overtime(root.Find("fire"))}, cinders {Overtime(root.Find("cinders"))}"); continue; }
        // A _Color set in the renderer's property block takes precedence over the shared
        // material's.
        var ember = enabled.Find("Cube").GetComponent<MeshRenderer>(); var block = new MaterialPropertyBlock(); ember.GetPropertyBlock(block);
        Console.WriteLine($"  {go.name}: rear flames {(enabled.Find(SmelterGrateFire.Plugin.Marker) != null ? "yes" : "no")}, flames {Overtime(enabled.Find("flames"))}, smoke {Overtime(enabled.Find("smoke (1)"))}, " +
            $"ash {Hex(enabled.Find("flare").GetComponent<ParticleSystem>().main.startColor.color)}, embers {Hex(block.HasColor("_Color") ? block.GetColor("_Color") : ember.sharedMaterial.GetColor("_Color"))}, " +
            $"lights {Hex(enabled.Find("Point light").GetComponent<Light>().color)} {Hex(enabled.Find("Point light (1)").GetComponent<Light>().color)}");
    }
    Console.WriteLine("  chat sent: [" + string.Join(", ", chat.m_sent) + "]");
    Console.WriteLine($"  held: chat focus {chat.HasFocus()}, player input {Player.m_localPlayer?.TakeInput()}, menu open {Menu.IsVisible()}, cursor {ZCursor.LockState}{(ZCursor.Visible ? " shown" : " hidden")}");
}
