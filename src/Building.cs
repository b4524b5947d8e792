using HarmonyLib;
using UnityEngine;

namespace FreeCamBuildAndTerrainTweaks
{
    // Lifts the game's rules on where pieces may be placed and the ground dug. The game asks one
    // no-build check for both, so what it is checking for is remembered around each caller.
    internal static class Building
    {
        private enum Check { None, Build, Dig }

        private static Check _checking;

        [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
        private static class UpdatePlacementGhost_Patch
        {
            // A ghost with a TerrainOp is the hoe or cultivator. A piece not allowed in dungeons is
            // let in for the call and kept in __state to be put back.
            private static void Prefix(GameObject ___m_placementGhost, out Piece __state)
            {
                __state = null;
                if (___m_placementGhost == null) { return; }

                bool dig = ___m_placementGhost.GetComponent<TerrainOp>() != null;
                _checking = dig ? Check.Dig : Check.Build;
                Piece piece = ___m_placementGhost.GetComponent<Piece>();
                if (!dig && piece != null && !piece.m_allowedInDungeons && Sync.Get(Plugin.BuildAnywhere))
                {
                    piece.m_allowedInDungeons = true;
                    __state = piece;
                }
            }

            private static void Finalizer(Piece __state)
            {
                _checking = Check.None;
                if (__state != null)
                {
                    __state.m_allowedInDungeons = false;
                }
            }
        }

        // The pickaxe's dig.
        [HarmonyPatch(typeof(Attack), "SpawnOnHitTerrain")]
        private static class SpawnOnHitTerrain_Patch
        {
            private static void Prefix() { _checking = Check.Dig; }

            private static void Finalizer() { _checking = Check.None; }
        }

        // Asked outside those two callers, the game's answer stands.
        [HarmonyPatch(typeof(Location), "IsInsideNoBuildLocation")]
        private static class IsInsideNoBuildLocation_Patch
        {
            private static void Postfix(ref bool __result)
            {
                if (__result && ((_checking == Check.Build && Sync.Get(Plugin.BuildAnywhere)) || (_checking == Check.Dig && Sync.Get(Plugin.DigAnywhere))))
                {
                    __result = false;
                }
            }
        }

        [HarmonyPatch(typeof(Player), "TestGhostClipping")]
        private static class TestGhostClipping_Patch
        {
            private static void Prefix(ref float maxPenetration)
            {
                if (Sync.Get(Plugin.RelaxedClipping))
                {
                    maxPenetration = Sync.Get(Plugin.ClippingTolerance);
                }
            }
        }

        [HarmonyPatch(typeof(Player), "CheckPlacementGhostVSPlayers")]
        private static class CheckPlacementGhostVSPlayers_Patch
        {
            private static void Postfix(ref bool __result)
            {
                if (Sync.Get(Plugin.IgnorePlayersInTheWay))
                {
                    __result = false;
                }
            }
        }
    }
}
