using System;
using System.Collections.Generic;
using System.IO;
using FreeCamBuildAndTerrainTweaks;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The patches and the game's statics are shared by the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the plugin as the host does, from a fresh .cfg file. Objects stand far apart, as the game's
// lists of them outlive a world.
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

    internal static string Status(Player player)
    {
        Frames(1);
        return Field(player, "m_placementStatus").GetValue().ToString();
    }

    // The height that thirty pickaxe hits at (x, 0, 0) reach.
    internal static float Dig(float x, float delta)
    {
        var dig = new GameObject("pickaxe dig").AddComponent<TerrainOp>();
        dig.m_settings.m_raise = true;
        dig.m_settings.m_raiseDelta = delta;
        for (int i = 0; i < 30; i++) { Attack.SpawnOnHitTerrain(new Vector3(x, 0f, 0f), dig.gameObject); }
        return Field(TerrainComp.FindTerrainCompiler(Vector3.zero), "m_levelDelta").GetValue<Dictionary<(int, int), float>>()[((int)x, 0)];
    }
}
