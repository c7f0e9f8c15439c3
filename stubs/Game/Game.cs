// Stand-in for the game's own classes (its main assembly), not the game: the classes that the
// plug-in patches and reads, each with a plain body, written from the plug-in's calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    void Awake() { m_localPlayer = this; }
    void OnDestroy() { if (m_localPlayer == this) m_localPlayer = null; }
    /// <summary>True while the player may act: not while chat has focus.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => Chat.instance == null || !Chat.instance.HasFocus();
}

public class ChatInput
{
    public string text = "";
    public bool isFocused;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public readonly ChatInput m_input = new ChatInput();
    /// <summary>The messages sent, as the chat window shows them.</summary>
    public readonly List<string> m_sent = new List<string>();
    void Awake() { instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>Enter sends what was typed and takes the focus off the field.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        if (!ZInput.GetKeyDown(KeyCode.Return, true)) return;
        if (m_input.text.Length > 0) InputText();
        m_input.text = ""; m_input.isFocused = false;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void InputText() { m_sent.Add(m_input.text); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasFocus() => m_input.isFocused;
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    bool open;
    void Awake() { instance = this; }
    public static bool IsVisible() => instance != null && instance.open;
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { if (ZInput.GetKeyDown(KeyCode.Escape, true)) open = !open; }
}

public class GameCamera : MonoBehaviour
{
    void LateUpdate() { UpdateMouseCapture(); }
    /// <summary>Locks and hides the cursor while playing; frees it while the menu is open.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateMouseCapture()
    {
        if (Menu.IsVisible()) { ZCursor.LockState = CursorLockMode.None; ZCursor.Show(); }
        else { ZCursor.LockState = CursorLockMode.Locked; ZCursor.Hide(); }
    }
}

public static class ZCursor
{
    public static CursorLockMode LockState { get; set; }
    public static bool Visible { get; private set; }
    public static void Show() { Visible = true; }
    public static void Hide() { Visible = false; }
}

public static class ZInput
{
    static readonly Dictionary<KeyCode, int> pressed = new Dictionary<KeyCode, int>();
    /// <summary>The host's part presses a key; it is down during the next frame.</summary>
    public static void Press(KeyCode key) { pressed[key] = Time.frameCount + 1; }
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => pressed.TryGetValue(key, out int frame) && frame == Time.frameCount;
}

public class ZNetView : MonoBehaviour
{
    /// <summary>Set while a piece is placed as a ghost: its view gets no network data.</summary>
    public static bool m_ghost;
    object data;
    void Awake() { if (!m_ghost) data = new object(); }
    public bool IsValid() => data != null;
}

public class Smelter : MonoBehaviour
{
    public string m_name;
    public GameObject m_enabledObject;
    void Awake() { }
}

public class LightFlicker : MonoBehaviour { }
public class LightLod : MonoBehaviour { }
