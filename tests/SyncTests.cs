/*
 * Starts a separate server process with deeper digging enabled and connects the in-process client
 * to it. The test checks that the client digs by the server's values while connected and that its
 * local config file is left as it was. It then checks that the client falls back to the game's
 * limit after disconnecting. The server exits when its standard input is closed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FreeCamBuildAndTerrainTweaks;
using Xunit;

public class SyncTests
{
    [Fact]
    public void A_player_digs_by_the_servers_settings_until_it_leaves()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(dir, World.ConfigPath), "[Terrain]\nDeeperDigging = true\nMaxDigDepth = 20\n");
        string example = Path.Combine(AppContext.BaseDirectory, "example.dll");
        using Process server = Process.Start(new ProcessStartInfo("dotnet", $"\"{example}\" server 0")
            { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true });
        string line;
        // The server prints its chosen port as the last word of its listening line.
        while (!(line = server.StandardOutput.ReadLine()).StartsWith("server listening")) { }
        int port = int.Parse(line.Split(' ')[^1]);

        World.Load();
        ZNet.Connect("localhost", port);
        // Polls for up to 500 frames, about five seconds, until the server's value has arrived
        // through `Sync`.
        for (int i = 0; i < 500 && !Sync.Get(Plugin.DeeperDigging); i++) { World.Frames(1); Thread.Sleep(10); }
        Assert.Equal(-20f, World.Dig(2000f, -1f));
        // Synced values are not written back to the client's own config file.
        Assert.Contains("DeeperDigging = false", File.ReadAllText(World.ConfigPath));

        ZNet.instance.Shutdown();
        World.Frames(1);
        // After shutdown the local settings apply again, so digging stops at the game's -8.
        Assert.Equal(-8f, World.Dig(2001f, -1f));
        server.StandardInput.Close();
        Assert.True(server.WaitForExit(10000) && server.ExitCode == 0);
    }
}
