// Stand-in for the game's prefabs, not the game: the smelter and its two loading effects, built in
// the layout that the plug-in checks and spawned as "<name>(Clone)" so that their Awake runs.
using System;
using UnityEngine;

public static class Prefabs
{
    /// <summary>Spawns smelter, vfx_smelter_addfuel or vfx_smelter_addore; a ghost gets an invalid network view.</summary>
    public static GameObject Spawn(string name, bool ghost = false)
    {
        var root = new GameObject(name + "(Clone)");
        root.SetActive(false);
        root.AddComponent<ZNetView>();
        if (name == "smelter") Smelter(root);
        else if (name == "vfx_smelter_addfuel" || name == "vfx_smelter_addore") Effect(root);
        else { UnityEngine.Object.Destroy(root); throw new ArgumentException("No prefab named " + name); }
        ZNetView.m_ghost = ghost;
        try { root.SetActive(true); } finally { ZNetView.m_ghost = false; }
        return root;
    }

    static void Smelter(GameObject root)
    {
        var smelter = root.AddComponent<Smelter>();
        smelter.m_name = "$piece_smelter";
        var enabled = smelter.m_enabledObject = Child(root, "_enabled");
        var flame = Material("flame", "Legacy Shaders/Particles/Additive");
        foreach (string n in new[] { "flames", "flames (1)", "flames (2)" }) Particles(enabled, n, flame, new Color(1f, 0.6f, 0.2f), new Color(0.8f, 0.2f, 0.05f));
        Particles(enabled, "smoke (1)", Material("fog", "Lux Lit Particles/ Bumped"), new Color(0.3f, 0.27f, 0.25f), new Color(0.15f, 0.15f, 0.15f));
        var glow = Material("light_glow", "Legacy Shaders/Particles/Alpha Blended");
        for (int i = 0; i < 4; i++)
        {
            var ash = Particles(enabled, i == 0 ? "flare" : "flare (" + i + ")", glow);
            var main = ash.main; main.startColor = new Color(1f, 0.55f, 0.2f, 0.8f);
            ash.transform.localPosition = new Vector3(0.3f * i - 0.45f, 0.4f, -0.6f);
            ash.Emit(3);
        }
        var log = Material("fire_log", "Standard");
        log.SetColor("_Color", new Color(0.9f, 0.45f, 0.2f));
        log.SetColor("_EmissionColor", new Color(1f, 0.4f, 0.1f));
        foreach (string n in new[] { "Cube", "Cube (1)" }) Child(enabled, n).AddComponent<MeshRenderer>().sharedMaterial = log;
        foreach (string n in new[] { "Point light", "Point light (1)" })
        {
            var light = Child(enabled, n).AddComponent<Light>();
            light.type = LightType.Point; light.color = new Color(1f, 0.62f, 0.3f);
            light.gameObject.AddComponent<LightFlicker>(); light.gameObject.AddComponent<LightLod>();
        }
    }

    static void Effect(GameObject root)
    {
        Particles(root, "smoke", Material("smoke", "Lux Lit Particles/ Bumped"), new Color(0.4f, 0.38f, 0.36f), new Color(0.2f, 0.2f, 0.2f));
        Particles(root, "fire", Material("flameball_flipbook_gradient", "Custom/Gradient Mapped Particle (Unlit)"), new Color(1f, 0.7f, 0.3f), new Color(0.9f, 0.3f, 0.05f));
        Particles(root, "cinders", Material("flame_small", "Legacy Shaders/Particles/Additive"), new Color(1f, 0.5f, 0.15f), new Color(0.6f, 0.15f, 0f));
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static Material Material(string name, string shader) => new Material(Shader.Find(shader)) { name = name };

    /// <summary>With colours, the system's colour over lifetime is on and blends from the first to the last.</summary>
    static ParticleSystem Particles(GameObject parent, string name, Material material, params Color[] colors)
    {
        var go = Child(parent, name);
        var system = go.AddComponent<ParticleSystem>();
        go.AddComponent<ParticleSystemRenderer>().sharedMaterial = material;
        if (colors.Length == 0) return system;
        var gradient = new Gradient();
        gradient.SetKeys(new[] { new GradientColorKey(colors[0], 0f), new GradientColorKey(colors[1], 1f) }, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        var overLifetime = system.colorOverLifetime; overLifetime.enabled = true; overLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
        return system;
    }
}
