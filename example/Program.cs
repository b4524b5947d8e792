// The host's part: loads the plugin as BepInEx does, creates the local player with the hammer out and
// the game camera, and runs a frame per line of input, holding the keys it names. "server PORT" runs
// a dedicated server until its input closes; "join HOST PORT" is a player on it.
using System;
using System.Threading;
using System.Threading.Tasks;
using FreeCamBuildAndTerrainTweaks;
using UnityEngine;

public static class Program
{
    public const float FrameTime = 0.1f;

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
        if (args.Length == 2 && args[0] == "server")
        {
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Console.WriteLine("server listening on port " + ZNet.StartServer(int.Parse(args[1])));
            Task input = Task.Run(() => Console.In.ReadToEnd());
            while (!input.IsCompleted)
            {
                Host.Frame(FrameTime);
                Thread.Sleep(20);
            }
            return;
        }

        Start();
        if (args.Length == 3 && args[0] == "join")
        {
            ZNet.Connect(args[1], int.Parse(args[2]));
        }
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Host.Frame(FrameTime, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            Console.WriteLine($"camera {GameCamera.instance.transform.position} free-cam {(FreeCam.Active ? "on" : "off")}");
        }
    }
}
