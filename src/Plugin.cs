/*
 * BepInEx entry point for the mod. It declares the plugin, its Jotunn dependency and its network
 * compatibility, binds every setting in Awake, and then applies every Harmony patch in the
 * assembly. The settings sit in static fields that the other classes read. Update runs Sync.Tick
 * and then FreeCam.Tick each frame, and OnGUI hands drawing to Support.Draw. Awake sets Log and
 * Instance before anything else, because AddWarning reaches the config through Instance.
 */
using BepInEx;
using BepInEx.Logging;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace FreeCamBuildAndTerrainTweaks
{
    /// <summary>
    /// Under the NetworkCompatibility attribute below, clients are expected to have the mod, with
    /// versions matched at the minor level.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.ClientMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.freecambuildandterraintweaks";
        public const string PluginName = "FreeCamBuildAndTerrainTweaks";
        public const string PluginVersion = "1.0.1";

        /// <summary>
        /// These static entries stay null until Awake binds them, so other classes can use them
        /// only after the plugin has loaded.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;
        internal static ConfigEntry<KeyCode> UpKey, DownKey;
        internal static ConfigEntry<float> Speed, MaxDistance;
        /// <summary>
        /// The building, terrain and station entries are bound through Sync.Bind and read elsewhere
        /// through Sync.Get. The control, camera and display entries are bound with Config.Bind and
        /// read through .Value.
        /// </summary>
        internal static ConfigEntry<bool> DeeperDigging;
        internal static ConfigEntry<int> MaxDigDepth;
        internal static ConfigEntry<bool> HigherRaising;
        internal static ConfigEntry<int> MaxRaiseHeight;
        internal static ConfigEntry<bool> BuildAnywhere;
        internal static ConfigEntry<bool> DigAnywhere;
        internal static ConfigEntry<bool> RelaxedClipping;
        internal static ConfigEntry<float> ClippingTolerance;
        internal static ConfigEntry<int> StationRange, ExtensionRange;
        internal static ConfigEntry<bool> UpgradesIgnoreOverlap;
        internal static ConfigEntry<bool> IgnorePlayersInTheWay;
        internal static ConfigEntry<bool> ShowSupport;
        internal static ConfigEntry<SupportFormat> SupportStyle;
        internal static ConfigEntry<int> SupportFontSize;
        internal static ConfigEntry<SupportPosition> SupportPlacement;
        internal static ConfigEntry<SupportDirection> SupportReading;

        /// <summary>
        /// Lets the static AddWarning reach this instance's Config.
        /// </summary>
        internal static Plugin Instance;
        internal static ManualLogSource Log;

        // Shown in Configuration Manager at the top of the setting's own section.
        private const string IntegrityWarning = "May not work correctly unless this mod is also installed on the server and by all other players.";
        /// <summary>
        /// Used for the Terrain section's warning row, just as IntegrityWarning is used for the
        /// Structural Integrity section.
        /// </summary>
        private const string TerrainWarning = "May not work correctly unless all other players have this mod too.";

        // Settings are sorted by this order rather than alphabetically.
        private static ConfigDescription Describe(string text, int order, AcceptableValueBase range = null)
            => new ConfigDescription(text, range, new ConfigurationManagerAttributes { Order = order });

        /// <summary>
        /// The order matters here: everything is bound, and Integrity.Setup has filled its material
        /// table, before PatchAll installs any patch that reads them.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            Instance = this;

            // Within a section, rows with a higher order sort first, so ToggleFreeCam (3) comes
            // before MoveUp (2) and MoveDown (1).
            ToggleKey = Config.Bind("Controls", "ToggleFreeCam", new KeyboardShortcut(KeyCode.F6),
                Describe("Press while the hammer is out to enter or leave free-cam. Hold your sprint key to fly faster.", 3));
            UpKey = Config.Bind("Controls", "MoveUp", KeyCode.Space, Describe("Fly straight up.", 2));
            DownKey = Config.Bind("Controls", "MoveDown", KeyCode.LeftControl, Describe("Fly straight down.", 1));
            Speed = Config.Bind("Camera", "Speed", 10f,
                Describe("Flying speed in meters per second.", 2, new AcceptableValueRange<float>(1f, 100f)));
            MaxDistance = Config.Bind("Camera", "MaxDistanceFromPlayer", 100f,
                Describe("How far the camera may fly from your character, in meters. The world only exists around your character, so much further shows empty land and building there will not work.", 1, new AcceptableValueRange<float>(10f, 300f)));

            ShowSupport = Config.Bind("Display", "ShowSupport", false,
                Describe("With the hammer out, show a piece's structural support under its health bar when you aim at it. Only the number the game already tracks; nothing is sent anywhere.", 2));
            // The display orders run from 2 down to -2, so the rows appear in the order they are
            // bound here.
            SupportStyle = Config.Bind("Display", "SupportFormat", SupportFormat.Both,
                Describe("How to show it: the number, the percentage, or both. 0 means the piece collapses: the number counts support above the collapse point, out of the most the material can have above it.", 1));
            SupportFontSize = Config.Bind("Display", "SupportFontSize", 18,
                Describe("Size of the support text.", 0, new AcceptableValueRange<int>(8, 60)));
            SupportPlacement = Config.Bind("Display", "SupportPosition", SupportPosition.Below,
                Describe("Where the support text sits next to the health bar.", -1));
            SupportReading = Config.Bind("Display", "SupportTextDirection", SupportDirection.Horizontal,
                Describe("Which way the text reads. Horizontal is normal. Vertical 1 is turned so you tilt your head to the right to read it; Vertical 2 so you tilt your head to the left.", -2));

            // Sync.Bind takes the description text and order directly, and an optional range,
            // where Config.Bind takes a full ConfigDescription.
            BuildAnywhere = Sync.Bind<bool>(Config, "Building", "BuildAnywhere", false,
                "Allow building in places the game normally blocks: dungeons and other interiors, and no-build areas such as the trader's bubble and the boss stone areas. Works with or without free-cam. Does not get around other players' wards. Digging is a separate setting (DigAnywhere).", 4);
            DigAnywhere = Sync.Bind<bool>(Config, "Building", "DigAnywhere", false,
                "Allow digging and hoeing the ground inside no-build areas, such as around the boss stones. Does not get around other players' wards.", 3);
            RelaxedClipping = Sync.Bind<bool>(Config, "Building", "RelaxedGroundPlacement", true,
                "Be forgiving when a piece (a workbench, say) sinks into slopes or overlaps things. The game normally refuses if it overlaps by more than 0.2 m.", 2);
            ClippingTolerance = Sync.Bind<float>(Config, "Building", "OverlapTolerance", 1.0f,
                "How far, in meters, a piece may sink into the ground or other objects and still be placed (the game's own limit is 0.2).", 1, new AcceptableValueRange<float>(0.2f, 3f));
            IgnorePlayersInTheWay = Sync.Bind<bool>(Config, "Building", "IgnorePlayersInTheWay", false,
                "Let pieces be placed where a player (or you) is standing. Normally the game refuses with a \"blocked\" message.", 0);
            DeeperDigging = Sync.Bind<bool>(Config, "Terrain", "DeeperDigging", false,
                "Allow digging deeper than the game's limit (below the ground's original height). Off = vanilla.", 4);
            // With the 8–50 range, MaxDigDepth can never go below the 8 m that Digging uses as its
            // floor anyway.
            MaxDigDepth = Sync.Bind<int>(Config, "Terrain", "MaxDigDepth", 8,
                "How deep you may dig, in meters, when DeeperDigging is on. (Vanilla is 8.)", 3, new AcceptableValueRange<int>(8, 50));
            HigherRaising = Sync.Bind<bool>(Config, "Terrain", "HigherRaising", false,
                "Allow raising the ground higher than the game's limit (above the ground's original height). Off = vanilla.", 2);
            MaxRaiseHeight = Sync.Bind<int>(Config, "Terrain", "MaxRaiseHeight", 8,
                "How high you may raise the ground, in meters, when HigherRaising is on. (Vanilla is 8.)", 1, new AcceptableValueRange<int>(8, 50));

            // These orders (99990, 99980, 99970) put the station rows above any lower-ordered rows
            // in their section.
            StationRange = Sync.Bind<int>(Config, "Stations", "StationRange", 20,
                "How far from a crafting station (workbench, forge...) you can still build the pieces that need it, in meters. (Vanilla is 20.) Stations with a shorter vanilla range are scaled in proportion.", 99990, new AcceptableValueRange<int>(0, 100));
            ExtensionRange = Sync.Bind<int>(Config, "Stations", "UpgradeRange", 5,
                "How far from its crafting station a station upgrade (the extra pieces that improve a workbench, forge and so on) can be placed, and still count, in meters. (Vanilla is 5.)", 99980, new AcceptableValueRange<int>(0, 100));
            UpgradesIgnoreOverlap = Sync.Bind<bool>(Config, "Stations", "UpgradesIgnoreOverlap", false,
                "Station upgrades can be placed right next to or inside each other and other things, with no \"not enough space\" or overlap message. Two upgrades of the same kind still only count once for the station's level.", 99970);

            // Only these two sections get a warning row. Each row is a real string entry under the
            // key "Warning", so it is also written to the config file.
            AddWarning("Structural Integrity", IntegrityWarning);
            AddWarning("Terrain", TerrainWarning);
            // Binds the global and per-material integrity sliders before the patches are applied.
            Integrity.Setup(Config);

            // PatchAll with no argument patches every HarmonyPatch class in this assembly,
            // including the nested ones in Digging, FreeCam, Integrity and StationUpgrades.
            new Harmony(PluginGUID).PatchAll();

            Logger.LogInfo($"{PluginName} {PluginVersion} loaded");
        }

        // A read-only row whose text Configuration Manager shows in its own colour, so it reads as a
        // notice rather than another setting. Pinned to order 99999, which sorts above every setting.
        private static void AddWarning(string section, string text)
        {
            // The "Warning" key sits in a different section for each call, so the two rows don't
            // collide.
            Instance.Config.Bind(section, "Warning", text, new ConfigDescription("Read me.", null,
                new ConfigurationManagerAttributes
                {
                    Order = 99999,
                    ReadOnly = true,
                    HideDefaultButton = true,
                    HideSettingName = true,
                    CustomDrawer = entry => DrawWarning(text),
                }));
        }

        private static void DrawWarning(string text)
        {
            // The previous colour is saved and restored, so the rows drawn after the warning
            // aren't tinted.
            Color was = GUI.color;
            GUI.color = new Color(1f, 0.85f, 0.3f);
            // The label style is copied with word wrap turned on, so a long warning wraps within
            // the window instead of widening it.
            GUIStyle style = new GUIStyle(GUI.skin.label) { wordWrap = true };
            GUILayout.Label("WARNING: " + text, style, GUILayout.ExpandWidth(true));
            GUI.color = was;
        }

        private void Update()
        {
            // Sync.Tick runs before FreeCam.Tick, so the free-cam logic runs after Sync's own
            // per-frame step.
            Sync.Tick();
            FreeCam.Tick();
        }

        // Unity calls this every frame to draw the IMGUI.
        private void OnGUI()
        {
            Support.Draw();
        }
    }
}
