/*
 * Extends how far crafting stations and station upgrades reach. Prefixes scale the relevant range
 * fields just before a game range query runs, and save the old values in Harmony's __state.
 * Finalizers, which run even if the original method throws, then write the old values back, so the
 * stored ranges stay the vanilla ones. A second group of patches lets upgrades overlap other
 * objects when UpgradesIgnoreOverlap is on: overlap checks that would fail report success, and new
 * upgrade pieces get no block radius.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace FreeCamBuildAndTerrainTweaks
{
    internal static class StationUpgrades
    {
        private const float VanillaRange = 5f;
        private const float VanillaBuildRange = 20f;

        /// <summary>
        /// For example, an UpgradeRange of 10 gives a scale of 2, the default of 5 gives 1, and 0
        /// gives 0, which makes every upgrade range zero.
        /// </summary>
        private static float Scale { get { return Sync.Get(Plugin.ExtensionRange) / VanillaRange; } }

        private static List<StationExtension> AllExtensions()
        {
            // Traverse reads the static field by name and returns the game's own list, not a copy.
            return Traverse.Create(typeof(StationExtension)).Field("m_allExtensions").GetValue<List<StationExtension>>();
        }

        private static List<CraftingStation> AllStations()
        {
            return Traverse.Create(typeof(CraftingStation)).Field("m_allStations").GetValue<List<CraftingStation>>();
        }

        // The distance is scaled for the duration of the call and restored afterwards, so the stored
        // value stays the vanilla one.
        [HarmonyPatch(typeof(StationExtension), "FindClosestStationInRange")]
        private static class FindClosestStationInRange_Patch
        {
            private static void Prefix(StationExtension __instance, out float __state)
            {
                // The unscaled value is kept in __state, so the finalizer can put it back after
                // the call.
                __state = __instance.m_maxStationDistance;
                __instance.m_maxStationDistance = __state * Scale;
            }

            private static void Finalizer(StationExtension __instance, float __state)
            {
                // Runs whether or not the original method threw, so the scaled value never stays
                // behind.
                __instance.m_maxStationDistance = __state;
            }
        }

        [HarmonyPatch(typeof(StationExtension), "FindStationsInRange")]
        private static class FindStationsInRange_Patch
        {
            private static void Prefix(StationExtension __instance, out float __state)
            {
                __state = __instance.m_maxStationDistance;
                __instance.m_maxStationDistance = __state * Scale;
            }

            private static void Finalizer(StationExtension __instance, float __state)
            {
                __instance.m_maxStationDistance = __state;
            }
        }

        [HarmonyPatch(typeof(StationExtension), "FindExtensions")]
        private static class FindExtensions_Patch
        {
            /// <summary>
            /// Every extension is scaled, not just one, because a station looking for extensions
            /// checks each extension's own distance.
            /// </summary>
            private static void Prefix(out float[] __state)
            {
                List<StationExtension> all = AllExtensions();
                __state = new float[all.Count];
                float scale = Scale;
                for (int i = 0; i < all.Count; i++)
                {
                    // The saved values line up by index with the list, so the restore depends on
                    // the list keeping its order during the call.
                    __state[i] = all[i].m_maxStationDistance;
                    all[i].m_maxStationDistance = __state[i] * scale;
                }
            }

            private static void Finalizer(float[] __state)
            {
                if (__state == null) { return; }
                List<StationExtension> all = AllExtensions();
                // Both bounds are checked, so a list that changed size during the call restores
                // only the indices both have in common.
                for (int i = 0; i < all.Count && i < __state.Length; i++)
                {
                    all[i].m_maxStationDistance = __state[i];
                }
            }
        }

        [HarmonyPatch(typeof(CraftingStation), "HaveBuildStationInRange")]
        private static class HaveBuildStationInRange_Patch
        {
            // Every station is scaled, so a shorter vanilla range keeps its proportion.
            private static void Prefix(out float[] __state)
            {
                List<CraftingStation> all = AllStations();
                __state = new float[all.Count];
                // For example, a StationRange of 40 gives a scale of 2, so a station with a
                // vanilla range of 10 reaches 20 and one of 20 reaches 40.
                float scale = Sync.Get(Plugin.StationRange) / VanillaBuildRange;
                for (int i = 0; i < all.Count; i++)
                {
                    __state[i] = all[i].m_rangeBuild;
                    all[i].m_rangeBuild = __state[i] * scale;
                }
            }

            private static void Finalizer(float[] __state)
            {
                if (__state == null) { return; }
                List<CraftingStation> all = AllStations();
                for (int i = 0; i < all.Count && i < __state.Length; i++)
                {
                    all[i].m_rangeBuild = __state[i];
                }
            }
        }

        [HarmonyPatch(typeof(StationExtension), "OtherExtensionInRange")]
        private static class OtherExtensionInRange_Patch
        {
            private static void Postfix(ref bool __result)
            {
                // Only a true result is changed to false; a false result is left as it is.
                if (__result && Sync.Get(Plugin.UpgradesIgnoreOverlap))
                {
                    __result = false;
                }
            }
        }

        // Only ghosts that carry a StationExtension are let through.
        [HarmonyPatch(typeof(Player), "TestGhostClipping")]
        private static class TestGhostClipping_Patch
        {
            private static void Postfix(GameObject ghost, ref bool __result)
            {
                if (__result
                    && Sync.Get(Plugin.UpgradesIgnoreOverlap)
                    && ghost != null
                    && ghost.GetComponent<StationExtension>() != null)
                {
                    // The clipping test now reports no clip for an upgrade ghost, so it can be
                    // placed overlapping other objects.
                    __result = false;
                }
            }
        }

        [HarmonyPatch(typeof(StationExtension), "Awake")]
        private static class Awake_Patch
        {
            private static void Postfix(StationExtension __instance)
            {
                // The setting is checked only when an extension wakes, so pieces that woke while
                // it was off keep their block radius.
                if (!Sync.Get(Plugin.UpgradesIgnoreOverlap))
                {
                    return;
                }

                Piece piece = __instance.GetComponent<Piece>();
                if (piece != null)
                {
                    // A zero block radius keeps this piece from blocking other pieces placed near
                    // it.
                    piece.m_blockRadius = 0f;
                }
            }
        }
    }
}
