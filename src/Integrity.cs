/*
 * Changes how far structural support reaches by dividing the per-meter support losses that
 * WearNTear.GetMaterialProperties reports. Setup binds two global sliders, plus a Customize toggle
 * and two sliders for each of the nine listed materials. It files each material's entries in
 * Materials under its material type, and it has to run before the patch can find any per-material
 * entry. On each call, the postfix asks Percents which pair applies to the piece's material and
 * scales the two losses.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace FreeCamBuildAndTerrainTweaks
{
    // Scales how fast structural support is lost per meter, vertically and horizontally, either
    // globally or per material.
    internal static class Integrity
    {
        private static ConfigEntry<int> _globalVertical;
        private static ConfigEntry<int> _globalHorizontal;

        private const string Section = "Structural Integrity";
        private const string VerticalHelp = "How far support reaches straight up from the ground, in percent of vanilla. 100 = vanilla. 200 roughly doubles how tall a structure can get before it needs more support. Angled pieces use a mix of vertical and horizontal.";
        private const string HorizontalHelp = "How far support reaches sideways, in percent of vanilla. 100 = vanilla. 200 roughly doubles how far a floor, beam or overhang can reach. (Materials that lose nearly everything per meter, like stone sideways, need much higher values before it shows.)";

        internal static void Setup(ConfigFile config)
        {
            // This one range (25–500 percent) is shared by every slider bound here.
            var range = new AcceptableValueRange<int>(25, 500);

            // Orders 1000 and 999 place the global sliders above all the per-material rows, which
            // start at 900.
            _globalVertical = Sync.Bind(config, Section, "Vertical Strength", 100, VerticalHelp, 1000, range);
            _globalHorizontal = Sync.Bind(config, Section, "Horizontal Strength", 100, HorizontalHelp, 999, range);

            // The order drops by 10 for each material, and each material's three rows use order,
            // order-1 and order-2. For example, Wood gets 900/899/898 and Core wood gets
            // 890/889/888, so each group stays together in the order of Names.
            int order = 900;
            foreach (var mat in Names)
            {
                string name = mat.Value;
                var settings = new MaterialSettings();
                settings.Customize = Sync.Bind(config, Section, name + ": Customize", false,
                    "Turn on to set " + name + " separately from the global sliders. This reveals the two " + name + " sliders below it.", order);
                // The lambdas capture the settings variable, which is new on each pass of the
                // loop, so each one reads its own material's Customize toggle.
                settings.Vertical = Sync.Bind(config, Section, name + ": Vertical Strength", 100, VerticalHelp, order - 1, range, null, () => settings.Customize.Value);
                settings.Horizontal = Sync.Bind(config, Section, name + ": Horizontal Strength", 100, HorizontalHelp, order - 2, range, null, () => settings.Customize.Value);
                Materials[mat.Key] = settings;
                order -= 10;
            }
        }

        private class MaterialSettings
        {
            public ConfigEntry<bool> Customize;
            public ConfigEntry<int> Vertical, Horizontal;
        }

        /// <summary>
        /// A material type with no entry here uses the global sliders.
        /// </summary>
        private static readonly Dictionary<WearNTear.MaterialType, MaterialSettings> Materials = new Dictionary<WearNTear.MaterialType, MaterialSettings>();

        private static readonly KeyValuePair<WearNTear.MaterialType, string>[] Names =
        {
            new KeyValuePair<WearNTear.MaterialType, string>(WearNTear.MaterialType.Wood, "Wood"),
            new KeyValuePair<WearNTear.MaterialType, string>(WearNTear.MaterialType.HardWood, "Core wood"),
            new KeyValuePair<WearNTear.MaterialType, string>(WearNTear.MaterialType.Stone, "Stone"),
            new KeyValuePair<WearNTear.MaterialType, string>(WearNTear.MaterialType.Iron, "Iron"),
            new KeyValuePair<WearNTear.MaterialType, string>(WearNTear.MaterialType.Marble, "Marble"),
            new KeyValuePair<WearNTear.MaterialType, string>(WearNTear.MaterialType.BlackMarble, "Ashstone"),
            new KeyValuePair<WearNTear.MaterialType, string>(WearNTear.MaterialType.Ancient, "Ancient"),
            new KeyValuePair<WearNTear.MaterialType, string>(WearNTear.MaterialType.Ice, "Ice"),
            new KeyValuePair<WearNTear.MaterialType, string>(WearNTear.MaterialType.Timberwood, "Timberwood"),
        };

        // A material's own settings when it is customized, otherwise the global ones.
        private static void Percents(WearNTear.MaterialType type, out int vertical, out int horizontal)
        {
            // Customize is read through Sync.Get, the same way as the sliders.
            if (Materials.TryGetValue(type, out var settings) && Sync.Get(settings.Customize))
            {
                vertical = Sync.Get(settings.Vertical);
                horizontal = Sync.Get(settings.Horizontal);
                return;
            }

            vertical = Sync.Get(_globalVertical);
            horizontal = Sync.Get(_globalHorizontal);
        }

        [HarmonyPatch(typeof(WearNTear), "GetMaterialProperties")]
        private static class WearNTear_GetMaterialProperties_Patch
        {
            private static void Postfix(WearNTear __instance, ref float horizontalLoss, ref float verticalLoss)
            {
                Percents(__instance.m_materialType, out int vertical, out int horizontal);

                // At 100 the value is left untouched. Otherwise, at 200 a loss of 0.1 per meter
                // becomes 0.05, so support runs out about twice as far away. At 25 the loss is
                // multiplied by 4.
                if (vertical != 100)
                {
                    verticalLoss /= (vertical / 100f);
                }

                if (horizontal != 100)
                {
                    horizontalLoss /= (horizontal / 100f);
                }
            }
        }
    }
}
