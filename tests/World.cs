using System;
using System.IO;
using FreeCamBuildAndTerrainTweaks;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The plugin's patches and the game's statics are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the plugin as the host does, from a fresh .cfg file, into a world of its own. Tests place
// their objects far apart, as the game's station and location lists outlive a world.
internal static class World
{
    internal static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.PluginGUID + ".cfg");
    internal static StringWriter Output;

    internal static Player Load()
    {
        new Harmony(Plugin.PluginGUID).UnpatchAll(Plugin.PluginGUID);
        Host.Clear();
        if (File.Exists(ConfigPath)) { File.Delete(ConfigPath); }
        Console.SetOut(Output = new StringWriter());
        return Program.Start();
    }

    internal static void Frames(int count, params string[] held)
    {
        for (int i = 0; i < count; i++) { Host.Frame(Program.FrameTime, held); }
    }

    internal static T Add<T>(Vector3 position) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    internal static Traverse Field(object target, string name) => Traverse.Create(target).Field(name);
}
