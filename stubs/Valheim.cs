// Stand-in for the game Valheim's own classes, which no registry serves: the members that the plugin
// and the example use, with plain bodies that give the game's result on the state they are handed.
// The world is flat ground at height 0; interiors (dungeons) sit above 3000.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    private float m_health = 100f;

    public void SetHealth(float health) => m_health = health;
    public bool IsDead() => m_health <= 0f;
}

public class PieceTable { }

public class Player : Character
{
    public static Player m_localPlayer;
    public float m_maxPlaceDistance = 8f;

    private PieceTable m_buildPieces;
    private GameObject m_placementGhost;
    private PlacementStatus m_placementStatus;
    private Piece m_hoveringPiece;

    private enum PlacementStatus { Valid, Invalid, BlockedbyPlayer, NoBuildZone, MoreSpace, ExtensionMissingStation, NotInDungeon }

    // The hammer, hoe or cultivator's pieces while one is out.
    public void SetPlaceMode(PieceTable buildPieces) => m_buildPieces = buildPieces;
    public bool InPlaceMode() => m_buildPieces != null;
    public Piece GetHoveringPiece() => InPlaceMode() ? m_hoveringPiece : null;
    /// <summary>
    /// Prints to standard output in this stub, where the game shows the text on its message HUD.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine($"[{type}] {msg}");

    private bool TakeInput() => !IsDead();

    private void Update()
    {
        if (InPlaceMode()) { UpdatePlacementGhost(false); }
    }

    // Each later check overwrites an earlier one; only Valid places.
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (m_placementGhost == null) { return; }
        Piece piece = m_placementGhost.GetComponent<Piece>();
        Vector3 position = m_placementGhost.transform.position;
        m_placementStatus = PlacementStatus.Valid;
        StationExtension extension = m_placementGhost.GetComponent<StationExtension>();
        if (extension != null)
        {
            MethodInfo findClosest = typeof(StationExtension).GetMethod("FindClosestStationInRange", BindingFlags.Instance | BindingFlags.NonPublic);
            if (findClosest.Invoke(extension, new object[] { position }) == null) { m_placementStatus = PlacementStatus.ExtensionMissingStation; }
            if (extension.OtherExtensionInRange(piece.m_spaceRequirement)) { m_placementStatus = PlacementStatus.MoreSpace; }
        }
        if (!piece.m_allowedInDungeons && position.y > 3000f) { m_placementStatus = PlacementStatus.NotInDungeon; }
        if (Location.IsInsideNoBuildLocation(position)) { m_placementStatus = PlacementStatus.NoBuildZone; }
        if (CheckPlacementGhostVSPlayers()) { m_placementStatus = PlacementStatus.BlockedbyPlayer; }
        if (piece.m_noClipping && TestGhostClipping(m_placementGhost, 0.2f)) { m_placementStatus = PlacementStatus.Invalid; }
    }

    // The local player is the only character in this world.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CheckPlacementGhostVSPlayers() => Vector3.Distance(m_localPlayer.transform.position, m_placementGhost.transform.position) < 1f;

    // Only the ground stands in this world.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TestGhostClipping(GameObject ghost, float maxPenetration) => -ghost.transform.position.y > maxPenetration;
}

public class PlayerController : MonoBehaviour
{
    public static float m_mouseSens = 1f;
    public static bool m_invertMouse;

    private Player m_character;

    private void Awake() => m_character = GetComponent<Player>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput() => !m_character.IsDead();

    // The character turns with the mouse and walks forward at 4 m/s.
    private void Update()
    {
        if (!TakeInput()) { return; }
        Transform t = m_character.transform;
        t.rotation = Quaternion.Euler(0f, t.eulerAngles.y + ZInput.GetMouseDelta().x * m_mouseSens, 0f);
        if (ZInput.GetButton("Forward")) { t.position += t.rotation * Vector3.forward * (4f * Time.deltaTime); }
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;
    private void LateUpdate() => UpdateCamera(Time.deltaTime);

    // Behind and above the local player, looking the way the player faces.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCamera(float dt)
    {
        Player player = Player.m_localPlayer;
        if (player == null) { return; }
        Quaternion rot = player.transform.rotation;
        transform.SetPositionAndRotation(player.transform.position + rot * new Vector3(0f, 2f, -4f), rot);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1 }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_pieceSelectionWindow;
    public RectTransform m_pieceHealthRoot;

    private void Awake()
    {
        instance = this;
        m_pieceSelectionWindow = new GameObject("PieceSelection");
        m_pieceSelectionWindow.SetActive(false);
        // Just below the crosshair.
        m_pieceHealthRoot = new GameObject("PieceHealth").AddComponent<RectTransform>();
        m_pieceHealthRoot.position = new Vector3(960f, 480f, 0f);
    }

    public static bool IsPieceSelectionVisible() => instance != null && instance.m_pieceSelectionWindow.activeSelf;

    // The health bar shows while the hammer aims at a piece that can break.
    private void Update()
    {
        Piece piece = Player.m_localPlayer == null ? null : Player.m_localPlayer.GetHoveringPiece();
        m_pieceHealthRoot.gameObject.SetActive(piece != null && piece.GetComponent<WearNTear>() != null);
    }
}

public static class ZInput
{
    public static bool GetButton(string name) => Host.Held.Contains(name);
    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
    public static Vector2 GetMouseDelta() => Host.MouseDelta;
}

public class Piece : MonoBehaviour
{
    public float m_blockRadius;
    public bool m_allowedInDungeons;
    public bool m_noClipping;
    public float m_spaceRequirement;
}

public class TerrainOp : MonoBehaviour
{
    public Settings m_settings = new Settings();

    public class Settings
    {
        public bool m_raise;
        public float m_raiseDelta;
    }
}

public class TerrainComp : MonoBehaviour
{
    private static TerrainComp s_world;

    // Each vertex's height (by whole meters x and z) from the ground's original height.
    private readonly Dictionary<(int, int), float> m_levelDelta = new Dictionary<(int, int), float>();

    // One terrain covers this whole world.
    public static TerrainComp FindTerrainCompiler(Vector3 pos)
    {
        if (s_world == null) { s_world = new GameObject("Terrain").AddComponent<TerrainComp>(); }
        return s_world;
    }

    public void DoOperation(Vector3 pos, TerrainOp.Settings modifier)
    {
        // Only raising is acted on in this stub, whereas the game's terrain operation can also
        // level, smooth and paint.
        if (modifier.m_raise) { RaiseTerrain(pos, 1f, modifier.m_raiseDelta, false, 0f); }
    }

    // Only the vertex under worldPos changes here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RaiseTerrain(Vector3 worldPos, float radius, float delta, bool square, float power)
    {
        var vertex = ((int)Math.Round(worldPos.x), (int)Math.Round(worldPos.z));
        m_levelDelta.TryGetValue(vertex, out float level);
        m_levelDelta[vertex] = Mathf.Clamp(level + delta, -8f, 8f);
    }
}

public class Attack
{
    public static GameObject SpawnOnHitTerrain(Vector3 hitPoint, GameObject prefab)
    {
        if (Location.IsInsideNoBuildLocation(hitPoint)) { return null; }
        GameObject spawned = new GameObject("dig");
        spawned.transform.position = hitPoint;
        TerrainOp op = prefab.GetComponent<TerrainOp>();
        if (op != null) { TerrainComp.FindTerrainCompiler(hitPoint).DoOperation(hitPoint, op.m_settings); }
        return spawned;
    }
}

public class Location : MonoBehaviour
{
    public bool m_noBuild = true;
    public float m_exteriorRadius = 20f;

    private static readonly List<Location> m_allLocations = new List<Location>();

    private void Awake() => m_allLocations.Add(this);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsInsideNoBuildLocation(Vector3 point)
        => m_allLocations.Any(l => l.m_noBuild && Vector3.Distance(l.transform.position, point) < l.m_exteriorRadius);
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble, Ancient, BlackMarble, Ice, Timberwood }

    public MaterialType m_materialType;

    // A piece standing alone on the ground: support falls with its height.
    public float GetSupport()
    {
        GetMaterialProperties(out float maxSupport, out _, out _, out float verticalLoss);
        return Math.Max(0f, maxSupport * (1f - verticalLoss * transform.position.y));
    }

    // Per material: support at the ground, the collapse point, and the loss per meter sideways and up.
    private static readonly float[,] Materials =
    {
        { 100f, 10f, 0.2f, 0.125f }, { 1000f, 100f, 1f, 0.125f }, { 1500f, 20f, 1f / 13f, 1f / 13f }, { 140f, 10f, 1f / 6f, 0.1f },
        { 1500f, 100f, 0.5f, 1f / 7f }, { 5000f, 50f, 0.25f, 0.1f }, { 2000f, 100f, 0.3f, 0.1f }, { 500f, 10f, 0.5f, 0.25f }, { 200f, 10f, 0.15f, 0.1f },
    };

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GetMaterialProperties(out float maxSupport, out float minSupport, out float horizontalLoss, out float verticalLoss)
    {
        int m = (int)m_materialType;
        maxSupport = Materials[m, 0];
        minSupport = Materials[m, 1];
        horizontalLoss = Materials[m, 2];
        verticalLoss = Materials[m, 3];
    }
}

public class StationExtension : MonoBehaviour
{
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;

    private static readonly List<StationExtension> m_allExtensions = new List<StationExtension>();

    private void Awake() => m_allExtensions.Add(this);

    private CraftingStation FindClosestStationInRange(Vector3 point)
    {
        var stations = new List<CraftingStation>();
        CraftingStation.FindStationsInRange(m_craftingStation.m_name, point, m_maxStationDistance, stations);
        return stations.OrderBy(s => Vector3.Distance(s.transform.position, point)).FirstOrDefault();
    }

    private List<CraftingStation> FindStationsInRange(Vector3 center)
    {
        var stations = new List<CraftingStation>();
        CraftingStation.FindStationsInRange(m_craftingStation.m_name, center, m_maxStationDistance, stations);
        return stations;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void FindExtensions(CraftingStation station, Vector3 pos, List<StationExtension> extensions)
        => extensions.AddRange(m_allExtensions.Where(e => e.m_craftingStation.m_name == station.m_name && Vector3.Distance(e.transform.position, pos) < e.m_maxStationDistance));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OtherExtensionInRange(float radius)
        => m_allExtensions.Any(e => e != this && Vector3.Distance(e.transform.position, transform.position) < radius);
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public float m_rangeBuild = 20f;

    private static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();

    private void Awake() => m_allStations.Add(this);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
        => m_allStations.FirstOrDefault(s => s.m_name == name && Vector3.Distance(s.transform.position, point) < s.m_rangeBuild);

    public static void FindStationsInRange(string name, Vector3 point, float range, List<CraftingStation> stations)
        => stations.AddRange(m_allStations.Where(s => s.m_name == name && Vector3.Distance(s.transform.position, point) < range));
}
