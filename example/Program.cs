// The host's part, as the game and BepInEx do it: loads the plugin, creates the local player with the
// hammer out and the game camera, and runs one frame per line of standard input, holding the keys
// and buttons that the line names.
using System;
using FreeCamBuildAndTerrainTweaks;
using UnityEngine;

public static class Program
{
    public const float FrameTime = 0.1f;

    /// <summary>Loads the plugin as BepInEx does, then the world around the local player.</summary>
    public static Player Start()
    {
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        new GameObject("Hud").AddComponent<Hud>();
        GameObject body = new GameObject("Player");
        Player.m_localPlayer = body.AddComponent<Player>();
        body.AddComponent<PlayerController>();
        Player.m_localPlayer.SetPlaceMode(new PieceTable());
        new GameObject("GameCamera").AddComponent<GameCamera>();
        return Player.m_localPlayer;
    }

    public static void Main(string[] args)
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Host.Frame(FrameTime, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            Console.WriteLine($"camera {GameCamera.instance.transform.position} free-cam {(FreeCam.Active ? "on" : "off")}");
        }
    }
}
