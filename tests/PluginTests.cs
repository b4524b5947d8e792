/*
 * Drives the loaded plugin through the test `World` and checks what it binds, patches and changes
 * in the game. The tests cover these areas: config entries and their manager attributes, free-cam
 * flight and how it ends, the dig and raise limits, structural-integrity scaling, and
 * crafting-station upgrade placement. Each test starts with `World.Load()` and then advances
 * frames or reads `World.Output` to see the plugin's effects.
 */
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
    /// <summary>
    /// Assumes the plugin puts its `ConfigurationManagerAttributes` as the first description tag of
    /// every entry it binds.
    /// </summary>
    private static ConfigurationManagerAttributes Attributes(ConfigEntryBase entry) => (ConfigurationManagerAttributes)entry.Description.Tags[0];

    /// <summary>
    /// Binding an existing section and key returns the entry the plugin already made, so the
    /// default 0 is ignored and the test sees the live setting.
    /// </summary>
    private static ConfigEntry<int> Integrity(string key) => Plugin.Instance.Config.Bind("Structural Integrity", key, 0);

    [Fact]
    public void Loading_binds_every_setting_in_order_and_applies_every_patch()
    {
        World.Load();
        // Order values come back in the same sequence as the entries listed, including a negative
        // one, so the comparison also checks that each setting got its own position.
        Assert.Equal(new int?[] { 3, -2, 99990, 1000, 818 }, new ConfigEntryBase[] { Plugin.ToggleKey, Plugin.SupportReading, Plugin.StationRange,
            Integrity("Vertical Strength"), Integrity("Timberwood: Horizontal Strength") }.Select(e => Attributes(e).Order));
        ConfigurationManagerAttributes warning = Attributes(Plugin.Instance.Config.Bind("Terrain", "Warning", ""));
        Assert.True(warning.ReadOnly == true && warning.Order == 99999);
        // The read-only warning is drawn by its custom drawer, which writes the text into the
        // captured output rather than through a normal editor.
        warning.CustomDrawer(null);
        Assert.Contains("WARNING: May not work correctly unless all other players have this mod too.", World.Output.ToString());

        // A material's sliders show only while its Customize is on.
        ConfigurationManagerAttributes slider = Attributes(Integrity("Iron: Vertical Strength"));
        Assert.False(slider.Browsable);
        Plugin.Instance.Config.Bind("Structural Integrity", "Iron: Customize", false).Value = true;
        // Visibility is re-evaluated on a frame tick, not when the toggle is set, so one frame
        // must pass before the slider shows.
        World.Frames(1);
        Assert.True(slider.Browsable);

        // A new `Harmony` with the plugin's GUID sees the patches made under that id, so this
        // counts every method the plugin patched.
        Assert.Equal(15, new Harmony(Plugin.PluginGUID).GetPatchedMethods().Count());
        Assert.Contains("[Info   :FreeCamBuildAndTerrainTweaks] FreeCamBuildAndTerrainTweaks 1.0.1 loaded", World.Output.ToString());
        string file = File.ReadAllText(World.ConfigPath);
        Assert.All(new[] { "Controls", "Camera", "Display", "Building", "Terrain", "Stations", "Structural Integrity" }, s => Assert.Contains($"[{s}]", file));
    }

    [Fact]
    public void Free_cam_flies_within_range_while_the_character_stands_still()
    {
        Player player = World.Load();
        Transform cam = GameCamera.instance.transform;
        // F6 toggles free-cam and also widens the placement reach from the game's 8 to 155, which
        // is restored on exit.
        World.Frames(1, "F6");
        Assert.Contains("[TopLeft] Free-cam on", World.Output.ToString());
        Assert.Equal(155f, player.m_maxPlaceDistance);
        Vector3 start = cam.position;
        World.Frames(1, "Forward", "Left", "Space");
        World.Frames(1, "Backward", "Run", "LeftControl");
        // Frame one flies along (-1, 1, 1) normalized at one unit. Frame two flies along (0, -1,
        // -1) normalized, and with Run held the expected step is four units.
        Vector3 flown = new Vector3(-1f, 1f, 1f).normalized + new Vector3(0f, -1f, -1f).normalized * 4f;
        Assert.Equal(0f, Vector3.Distance(start + flown, cam.position), 3);

        // 90° right and up past the clamp; then inverted, back down past it.
        Host.MouseDelta = new Vector2(90f, 200f);
        World.Frames(1, "Right");
        // Pitch is clamped. A 200 upward delta stops at -89°, which Unity reports as 271, while
        // the 90 yaw passes unchanged.
        Assert.Equal(new[] { 271f, 90f }, new[] { cam.eulerAngles.x, cam.eulerAngles.y }.Select(a => (float)System.Math.Round(a)));
        PlayerController.m_invertMouse = true;
        // With inversion on, the same delta pushes pitch downward past the clamp, ending at +89.
        World.Frames(1);
        PlayerController.m_invertMouse = false;
        Host.MouseDelta = default;
        Assert.Equal(89f, cam.eulerAngles.x, 1);
        World.Frames(30, "Forward", "Run");
        // Thirty running frames would go much further, but the camera is held at 100 m from the
        // character, which never moved or turned.
        Assert.Equal(100f, Vector3.Distance(cam.position, player.transform.position), 3);
        Assert.Equal((Vector3.zero, Quaternion.identity), (player.transform.position, player.transform.rotation));

        // With the piece selection open the camera stays, but F6 still leaves.
        Hud.instance.m_pieceSelectionWindow.SetActive(true);
        Vector3 held = cam.position;
        // An open piece-selection window suppresses movement input, yet the F6 toggle is still
        // handled.
        World.Frames(1, "Backward");
        Assert.Equal(0f, Vector3.Distance(held, cam.position), 3);
        World.Frames(1, "F6");
        Assert.Contains("[TopLeft] Free-cam off", World.Output.ToString());
        Assert.Equal(8f, player.m_maxPlaceDistance);

        // Death and putting the hammer away leave too.
        World.Frames(1);
        World.Frames(1, "F6");
        player.SetHealth(0f);
        World.Frames(1);
        Assert.False(FreeCam.Active);
        player.SetHealth(100f);
        World.Frames(1, "F6");
        player.SetPlaceMode(null);
        World.Frames(1);
        Assert.False(FreeCam.Active);
    }

    [Fact]
    public void Digging_and_raising_reach_the_set_limits_and_never_less_than_the_game()
    {
        World.Load();
        // Startup logs how many of the game's depth limits inside `TerrainComp.RaiseTerrain` were
        // replaced.
        Assert.Contains("Dig depth: changed 2 limit(s) in TerrainComp.RaiseTerrain", World.Output.ToString());
        Plugin.MaxDigDepth.Value = 20;
        Plugin.MaxRaiseHeight.Value = 20;
        // Raising the limits alone changes nothing. While the toggles are off, digging and raising
        // stop at the game's ±8. Each dig uses a fresh x position so earlier edits don't add up.
        Assert.Equal(new[] { -8f, 8f }, new[] { World.Dig(1000f, -1f), World.Dig(1001f, 1f) });
        Plugin.DeeperDigging.Value = Plugin.HigherRaising.Value = true;
        Assert.Equal(new[] { -20f, 20f }, new[] { World.Dig(1002f, -1f), World.Dig(1003f, 1f) });
    }

    /// <summary>
    /// Reads the loss per meter that the game computes. Reflection copies the out parameters back
    /// into `args`, and slots 2 and 3 hold the horizontal and vertical values.
    /// </summary>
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
        WearNTear wood = World.Add<WearNTear>(Vector3.zero);
        WearNTear stone = World.Add<WearNTear>(Vector3.zero);
        stone.m_materialType = WearNTear.MaterialType.Stone;
        Assert.Equal((0.2f, 0.125f), Losses(wood));
        Integrity("Vertical Strength").Value = 200;
        Integrity("Horizontal Strength").Value = 50;
        // Strength scales loss inversely. At 200% vertical, 0.125 becomes 0.0625. At 50%
        // horizontal, 0.2 becomes 0.4.
        Assert.Equal((0.4f, 0.0625f), Losses(wood));

        Plugin.Instance.Config.Bind("Structural Integrity", "Wood: Customize", false).Value = true;
        Integrity("Wood: Vertical Strength").Value = 50;
        // Once wood is customized it ignores the global sliders. Its horizontal returns to 0.2 at
        // its own default, and its vertical at 50% doubles to 0.25. Stone still follows the global
        // scaling.
        Assert.Equal((0.2f, 0.25f), Losses(wood));
        Assert.Equal((2f, 0.0625f), Losses(stone));
    }

    /// <summary>
    /// Builds an upgrade piece with a block radius of 1 m, a space requirement of 2 m and no
    /// clipping, so overlap checks apply to it.
    /// </summary>
    private static StationExtension Upgrade(CraftingStation station, float x, float y = 0f)
    {
        Piece piece = World.Add<Piece>(new Vector3(x, y, 0f));
        piece.m_blockRadius = 1f;
        piece.m_spaceRequirement = 2f;
        piece.m_noClipping = true;
        StationExtension upgrade = piece.gameObject.AddComponent<StationExtension>();
        upgrade.m_craftingStation = station;
        return upgrade;
    }

    [Fact]
    public void Upgrades_count_within_UpgradeRange_and_may_overlap()
    {
        Player player = World.Load();
        // The forge sits far from anything else, so only the upgrades added here are near it. The
        // ghost is 9 m away, beyond the game's reach.
        CraftingStation forge = World.Add<CraftingStation>(new Vector3(5000f, 0f, 0f));
        StationExtension ghost = Upgrade(forge, 5009f);
        World.Field(player, "m_placementGhost").SetValue(ghost.gameObject);
        Assert.Equal("ExtensionMissingStation", World.Status(player));

        Plugin.ExtensionRange.Value = 10;
        Assert.Equal("Valid", World.Status(player));
        Assert.Single(Traverse.Create(ghost).Method("FindStationsInRange", ghost.transform.position).GetValue<List<CraftingStation>>());
        var found = new List<StationExtension>();
        StationExtension.FindExtensions(forge, forge.transform.position, found);
        Assert.Contains(ghost, found);
        // The ghost's own `m_maxStationDistance` stays at 5. The wider reach comes from the
        // setting, not from a changed field.
        Assert.Equal(5f, ghost.m_maxStationDistance);

        // Beside another upgrade, then also sunk 2 m into the ground.
        Upgrade(forge, 5008f);
        // The neighbour 1 m away falls inside the 2 m space requirement.
        Assert.Equal("MoreSpace", World.Status(player));
        ghost.transform.position = new Vector3(5009f, -2f, 0f);
        Assert.Equal("Invalid", World.Status(player));
        Plugin.UpgradesIgnoreOverlap.Value = true;
        Assert.Equal("Valid", World.Status(player));
        // With overlap ignored, newly added upgrades get a block radius of 0.
        Assert.Equal(0f, Upgrade(forge, 5007f).GetComponent<Piece>().m_blockRadius);
    }
}
