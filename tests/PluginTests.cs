using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using FreeCamBuildAndTerrainTweaks;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class PluginTests
{
    private static ConfigurationManagerAttributes Attributes(ConfigEntryBase entry) => (ConfigurationManagerAttributes)entry.Description.Tags[0];

    [Fact]
    public void Loading_binds_every_setting_in_order_and_applies_every_patch()
    {
        World.Load();
        ConfigFile config = Plugin.Instance.Config;

        Assert.Equal(3, Attributes(Plugin.ToggleKey).Order);
        Assert.Equal(-2, Attributes(Plugin.SupportReading).Order);
        Assert.Equal(99990, Attributes(Plugin.StationRange).Order);
        Assert.Equal(1000, Attributes(config.Bind("Structural Integrity", "Vertical Strength", 0)).Order);
        Assert.Equal(818, Attributes(config.Bind("Structural Integrity", "Timberwood: Horizontal Strength", 0)).Order);

        ConfigurationManagerAttributes warning = Attributes(config.Bind("Terrain", "Warning", ""));
        Assert.True(warning.ReadOnly);
        Assert.Equal(99999, warning.Order);
        warning.CustomDrawer(null);
        Assert.Contains("WARNING: May not work correctly unless all other players have this mod too.", World.Output.ToString());
        Attributes(config.Bind("Structural Integrity", "Warning", "")).CustomDrawer(null);
        Assert.Contains("WARNING: May not work correctly unless this mod is also installed on the server", World.Output.ToString());

        // A material's sliders show only while its Customize is on.
        ConfigEntry<bool> customize = config.Bind("Structural Integrity", "Iron: Customize", false);
        ConfigurationManagerAttributes slider = Attributes(config.Bind("Structural Integrity", "Iron: Vertical Strength", 0));
        Assert.False(slider.Browsable);
        customize.Value = true;
        World.Frames(1);
        Assert.True(slider.Browsable);

        string[] patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToArray();
        Assert.Subset(new HashSet<string>(patched), new HashSet<string>
        {
            "GameCamera.UpdateCamera", "PlayerController.TakeInput", "TerrainComp.RaiseTerrain", "WearNTear.GetMaterialProperties",
            "StationExtension.FindClosestStationInRange", "StationExtension.FindStationsInRange", "StationExtension.FindExtensions",
            "StationExtension.OtherExtensionInRange", "StationExtension.Awake", "Player.TestGhostClipping",
        });
        Assert.Contains("[Info   :FreeCamBuildAndTerrainTweaks] FreeCamBuildAndTerrainTweaks 1.0.1 loaded", World.Output.ToString());
        string file = File.ReadAllText(World.ConfigPath);
        foreach (string section in new[] { "Controls", "Camera", "Display", "Building", "Terrain", "Stations", "Structural Integrity" })
        {
            Assert.Contains($"[{section}]", file);
        }
    }

    [Fact]
    public void Free_cam_flies_within_range_while_the_character_stands_still()
    {
        Player player = World.Load();
        Transform cam = GameCamera.instance.transform;
        World.Frames(1);
        World.Frames(1, "F6");
        Assert.Contains("[TopLeft] Free-cam on", World.Output.ToString());
        Assert.Equal(155f, player.m_maxPlaceDistance);

        Vector3 start = cam.position;
        World.Frames(1, "Forward", "Left", "Space");
        Assert.Equal(0f, Vector3.Distance(start + new Vector3(-1f, 1f, 1f).normalized, cam.position), 3);
        World.Frames(1, "Backward", "Run");
        Assert.Equal(start.z + new Vector3(-1f, 1f, 1f).normalized.z - 4f, cam.position.z, 3);

        // The view turns with the mouse: 90° right, then up past the clamp; inverted, back down.
        Host.MouseDelta = new Vector2(90f, 200f);
        World.Frames(1, "Right", "LeftControl");
        Assert.Equal(271f, cam.eulerAngles.x, 1);
        Assert.Equal(90f, cam.eulerAngles.y, 1);
        PlayerController.m_invertMouse = true;
        World.Frames(1);
        PlayerController.m_invertMouse = false;
        Host.MouseDelta = new Vector2(0f, 0f);
        Assert.Equal(89f, cam.eulerAngles.x, 1);
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.Equal(0f, player.transform.eulerAngles.y);

        World.Frames(30, "Forward", "Run");
        Assert.Equal(100f, Vector3.Distance(cam.position, player.transform.position), 3);

        // With the piece selection open the camera stays, but F6 still leaves.
        Hud.instance.m_pieceSelectionWindow.SetActive(true);
        Vector3 held = cam.position;
        World.Frames(1, "Backward");
        Assert.Equal(0f, Vector3.Distance(held, cam.position), 3);
        World.Frames(1, "F6");
        Hud.instance.m_pieceSelectionWindow.SetActive(false);
        Assert.Contains("[TopLeft] Free-cam off", World.Output.ToString());
        Assert.Equal(8f, player.m_maxPlaceDistance);
        World.Frames(1, "Forward");
        Assert.NotEqual(Vector3.zero, player.transform.position);
    }

    [Theory]
    [InlineData("death")]
    [InlineData("hammer away")]
    public void Free_cam_ends_on_death_or_when_the_hammer_is_put_away(string why)
    {
        Player player = World.Load();
        World.Frames(1, "F6");
        if (why == "death") { player.SetHealth(0f); } else { player.SetPlaceMode(null); }
        World.Frames(1);
        Assert.False(FreeCam.Active);
        Assert.Contains("[TopLeft] Free-cam off", World.Output.ToString());
    }

    private static float Dig(float x, float delta, int hits)
    {
        var dig = new GameObject("pickaxe dig").AddComponent<TerrainOp>();
        dig.m_settings.m_raise = true;
        dig.m_settings.m_raiseDelta = delta;
        var point = new Vector3(x, 0f, 0f);
        for (int i = 0; i < hits; i++) { Attack.SpawnOnHitTerrain(point, dig.gameObject); }
        return World.Field(TerrainComp.FindTerrainCompiler(point), "m_levelDelta").GetValue<Dictionary<(int, int), float>>()[((int)x, 0)];
    }

    [Fact]
    public void Digging_and_raising_reach_the_set_limits_and_never_less_than_the_game()
    {
        World.Load();
        Assert.Contains("Dig depth: changed 2 limit(s) in TerrainComp.RaiseTerrain", World.Output.ToString());
        Plugin.MaxDigDepth.Value = 20;
        Plugin.MaxRaiseHeight.Value = 20;
        Assert.Equal(-8f, Dig(1000f, -1f, 30));
        Assert.Equal(8f, Dig(1001f, 1f, 30));

        Plugin.DeeperDigging.Value = true;
        Plugin.HigherRaising.Value = true;
        Assert.Equal(-20f, Dig(1002f, -1f, 30));
        Assert.Equal(20f, Dig(1003f, 1f, 30));
    }

    private static (float horizontal, float vertical) Losses(WearNTear piece)
    {
        object[] args = new object[4];
        AccessTools.Method(typeof(WearNTear), "GetMaterialProperties").Invoke(piece, args);
        return ((float)args[2], (float)args[3]);
    }

    [Fact]
    public void Integrity_scales_the_loss_per_meter_globally_or_per_material()
    {
        World.Load();
        ConfigFile config = Plugin.Instance.Config;
        WearNTear wood = World.Add<WearNTear>(Vector3.zero);
        WearNTear stone = World.Add<WearNTear>(Vector3.zero);
        stone.m_materialType = WearNTear.MaterialType.Stone;
        Assert.Equal((0.2f, 0.125f), Losses(wood));

        config.Bind("Structural Integrity", "Vertical Strength", 0).Value = 200;
        config.Bind("Structural Integrity", "Horizontal Strength", 0).Value = 50;
        Assert.Equal((0.4f, 0.0625f), Losses(wood));

        config.Bind("Structural Integrity", "Wood: Customize", false).Value = true;
        Assert.Equal((0.2f, 0.125f), Losses(wood));
        config.Bind("Structural Integrity", "Wood: Vertical Strength", 0).Value = 50;
        Assert.Equal((0.2f, 0.25f), Losses(wood));
        Assert.Equal((2f, 0.0625f), Losses(stone));
    }

    private static string Status(Player player) => World.Field(player, "m_placementStatus").GetValue().ToString();

    private static StationExtension Upgrade(CraftingStation station, Vector3 position)
    {
        var go = new GameObject("forge bellows");
        go.transform.position = position;
        Piece piece = go.AddComponent<Piece>();
        piece.m_blockRadius = 1f;
        piece.m_spaceRequirement = 2f;
        piece.m_noClipping = true;
        StationExtension upgrade = go.AddComponent<StationExtension>();
        upgrade.m_craftingStation = station;
        return upgrade;
    }

    [Fact]
    public void Upgrades_count_within_UpgradeRange_and_may_overlap()
    {
        Player player = World.Load();
        CraftingStation forge = World.Add<CraftingStation>(new Vector3(5000f, 0f, 0f));
        forge.m_name = "$piece_forge";
        StationExtension ghost = Upgrade(forge, new Vector3(5009f, 0f, 0f));
        World.Field(player, "m_placementGhost").SetValue(ghost.gameObject);
        World.Frames(1);
        Assert.Equal("ExtensionMissingStation", Status(player));

        Plugin.ExtensionRange.Value = 10;
        World.Frames(1);
        Assert.Equal("Valid", Status(player));
        Assert.Single(Traverse.Create(ghost).Method("FindStationsInRange", new object[] { ghost.transform.position }).GetValue<List<CraftingStation>>());
        var found = new List<StationExtension>();
        StationExtension.FindExtensions(forge, forge.transform.position, found);
        Assert.Contains(ghost, found);
        Assert.Equal(5f, ghost.m_maxStationDistance);

        // Beside another upgrade, and sunk 2 m into the ground.
        Upgrade(forge, new Vector3(5008f, 0f, 0f));
        World.Frames(1);
        Assert.Equal("MoreSpace", Status(player));
        ghost.transform.position = new Vector3(5009f, -2f, 0f);
        World.Frames(1);
        Assert.Equal("Invalid", Status(player));

        Plugin.UpgradesIgnoreOverlap.Value = true;
        World.Frames(1);
        Assert.Equal("Valid", Status(player));
        Assert.Equal(0f, Upgrade(forge, new Vector3(5007f, 0f, 0f)).GetComponent<Piece>().m_blockRadius);
        Assert.Equal(1f, ghost.GetComponent<Piece>().m_blockRadius);
    }
}
