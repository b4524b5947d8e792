/*
 * Checks the plugin's building options against the stub game. Each test loads a fresh world
 * through World.Load and sets up a placement ghost or crafting stations. It then switches Plugin
 * settings and checks either the placement status read after one frame or the station that a range
 * query finds. The static player field and the settings are shared across tests, so the tests rely
 * on running one at a time.
 */
using FreeCamBuildAndTerrainTweaks;
using UnityEngine;
using Xunit;

public class BuildingTests
{
    private static Player player;

    // The player's placement ghost; a no-build location reaches 20 m around (6000, 0, 0).
    private static Piece Ghost(Vector3 position)
    {
        // Each call adds another Location at the same point, and since one is enough for
        // IsInsideNoBuildLocation to match, the extra ones change no result.
        World.Add<Location>(new Vector3(6000f, 0f, 0f));
        Piece piece = World.Add<Piece>(position);
        World.Field(player, "m_placementGhost").SetValue(piece.gameObject);
        return piece;
    }

    [Fact]
    public void BuildAnywhere_places_in_no_build_areas_and_interiors()
    {
        player = World.Load();
        // 5 m from the location, inside its 20 m reach, so the status stays NoBuildZone even with
        // DigAnywhere on.
        Ghost(new Vector3(6005f, 0f, 0f));
        Plugin.DigAnywhere.Value = true;
        Assert.Equal("NoBuildZone", World.Status(player));
        Plugin.BuildAnywhere.Value = true;
        Assert.Equal("Valid", World.Status(player));

        Plugin.BuildAnywhere.Value = false;
        // 100 m from the location but at a height of 3500, above the 3000 where interiors begin,
        // for a piece not allowed in dungeons.
        Piece piece = Ghost(new Vector3(6100f, 3500f, 0f));
        Assert.Equal("NotInDungeon", World.Status(player));
        Plugin.BuildAnywhere.Value = true;
        Assert.Equal("Valid", World.Status(player));
        Assert.False(piece.m_allowedInDungeons);
    }

    [Fact]
    public void DigAnywhere_hoes_and_digs_in_no_build_areas_and_BuildAnywhere_does_not()
    {
        player = World.Load();
        var point = new Vector3(6010f, 0f, 0f);
        Ghost(point).gameObject.AddComponent<TerrainOp>();
        Plugin.BuildAnywhere.Value = true;
        Assert.Equal("NoBuildZone", World.Status(player));
        var dig = new GameObject("pickaxe dig");
        // Digging at the same point is still refused while only BuildAnywhere is on, so
        // SpawnOnHitTerrain returns null.
        Assert.Null(Attack.SpawnOnHitTerrain(point, dig));
        Plugin.DigAnywhere.Value = true;
        Assert.Equal("Valid", World.Status(player));
        Assert.NotNull(Attack.SpawnOnHitTerrain(point, dig));
    }

    [Fact]
    public void RelaxedGroundPlacement_lets_a_piece_sink_up_to_OverlapTolerance()
    {
        player = World.Load();
        // Sunk 0.9 m into the ground, which exceeds the game's 0.2 m limit and so gives Invalid; a
        // tolerance of 0.5 fails the same way.
        Ghost(new Vector3(6200f, -0.9f, 0f)).m_noClipping = true;
        Plugin.RelaxedClipping.Value = false;
        Assert.Equal("Invalid", World.Status(player));
        Plugin.RelaxedClipping.Value = true;
        Assert.Equal("Valid", World.Status(player));
        Plugin.ClippingTolerance.Value = 0.5f;
        Assert.Equal("Invalid", World.Status(player));
    }

    [Fact]
    public void IgnorePlayersInTheWay_places_where_a_player_stands()
    {
        player = World.Load();
        // The ghost stands exactly where the player does, a distance of 0, under the 1 m blocking
        // distance.
        Ghost(player.transform.position);
        Assert.Equal("BlockedbyPlayer", World.Status(player));
        Plugin.IgnorePlayersInTheWay.Value = true;
        Assert.Equal("Valid", World.Status(player));
    }

    [Fact]
    public void StationRange_scales_every_station_in_proportion()
    {
        World.Load();
        CraftingStation workbench = World.Add<CraftingStation>(new Vector3(7000f, 0f, 0f));
        CraftingStation shorter = World.Add<CraftingStation>(new Vector3(7100f, 0f, 0f));
        shorter.m_rangeBuild = 10f;
        Vector3 near = new Vector3(7030f, 0f, 0f), nearShorter = new Vector3(7115f, 0f, 0f);
        // Before the change, near is 30 m from a workbench reaching 20 m and nearShorter is 15 m
        // from a station reaching 10 m, so both lookups miss.
        Assert.Null(CraftingStation.HaveBuildStationInRange("", near));
        Assert.Null(CraftingStation.HaveBuildStationInRange("", nearShorter));
        Plugin.StationRange.Value = 40;
        Assert.Equal(workbench, CraftingStation.HaveBuildStationInRange("", near));
        Assert.Equal(shorter, CraftingStation.HaveBuildStationInRange("", nearShorter));
        // Both lookups now succeed while the fields still read 20 and 10, so the wider reach comes
        // without writing m_rangeBuild.
        Assert.Equal((20f, 10f), (workbench.m_rangeBuild, shorter.m_rangeBuild));
    }
}
