using FreeCamBuildAndTerrainTweaks;
using UnityEngine;
using Xunit;

public class BuildingTests
{
    // A ghost of the given piece, with a no-build location of 20 m around (6000, 0, 0).
    private static Piece Ghost(Player player, Vector3 position, bool hoe = false)
    {
        World.Add<Location>(new Vector3(6000f, 0f, 0f));
        Piece piece = World.Add<Piece>(position);
        if (hoe) { piece.gameObject.AddComponent<TerrainOp>(); }
        World.Field(player, "m_placementGhost").SetValue(piece.gameObject);
        return piece;
    }

    [Fact]
    public void BuildAnywhere_places_in_no_build_areas_and_interiors()
    {
        Player player = World.Load();
        Ghost(player, new Vector3(6005f, 0f, 0f));
        Plugin.DigAnywhere.Value = true;
        Assert.Equal("NoBuildZone", World.Status(player));
        Plugin.BuildAnywhere.Value = true;
        Assert.Equal("Valid", World.Status(player));

        Plugin.BuildAnywhere.Value = false;
        Piece piece = Ghost(player, new Vector3(6100f, 3500f, 0f));
        Assert.Equal("NotInDungeon", World.Status(player));
        Plugin.BuildAnywhere.Value = true;
        Assert.Equal("Valid", World.Status(player));
        Assert.False(piece.m_allowedInDungeons);
    }

    [Fact]
    public void DigAnywhere_hoes_and_digs_in_no_build_areas_and_BuildAnywhere_does_not()
    {
        Player player = World.Load();
        var point = new Vector3(6010f, 0f, 0f);
        Ghost(player, point, hoe: true);
        Plugin.BuildAnywhere.Value = true;
        Assert.Equal("NoBuildZone", World.Status(player));
        Assert.Null(Attack.SpawnOnHitTerrain(point, new GameObject("pickaxe dig")));

        Plugin.DigAnywhere.Value = true;
        Assert.Equal("Valid", World.Status(player));
        Assert.NotNull(Attack.SpawnOnHitTerrain(point, new GameObject("pickaxe dig")));
    }

    [Fact]
    public void RelaxedGroundPlacement_lets_a_piece_sink_up_to_OverlapTolerance()
    {
        Player player = World.Load();
        Piece piece = Ghost(player, new Vector3(6200f, -0.9f, 0f));
        piece.m_noClipping = true;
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
        Player player = World.Load();
        Ghost(player, player.transform.position);
        Assert.Equal("BlockedbyPlayer", World.Status(player));
        Plugin.IgnorePlayersInTheWay.Value = true;
        Assert.Equal("Valid", World.Status(player));
    }

    [Fact]
    public void StationRange_scales_every_station_in_proportion()
    {
        World.Load();
        CraftingStation workbench = World.Add<CraftingStation>(new Vector3(7000f, 0f, 0f));
        CraftingStation short_ = World.Add<CraftingStation>(new Vector3(7100f, 0f, 0f));
        workbench.m_name = short_.m_name = "$piece_workbench";
        short_.m_rangeBuild = 10f;
        Assert.Null(CraftingStation.HaveBuildStationInRange("$piece_workbench", new Vector3(7030f, 0f, 0f)));
        Assert.Null(CraftingStation.HaveBuildStationInRange("$piece_workbench", new Vector3(7115f, 0f, 0f)));

        Plugin.StationRange.Value = 40;
        Assert.Equal(workbench, CraftingStation.HaveBuildStationInRange("$piece_workbench", new Vector3(7030f, 0f, 0f)));
        Assert.Equal(short_, CraftingStation.HaveBuildStationInRange("$piece_workbench", new Vector3(7115f, 0f, 0f)));
        Assert.Equal(20f, workbench.m_rangeBuild);
        Assert.Equal(10f, short_.m_rangeBuild);
    }
}
