/*
 * Raises the game's fixed 8 m limits on how far terrain can be lowered or raised from its original
 * height, in up to four TerrainComp methods. Harmony calls TargetMethods to pick whichever of
 * those methods exist, then runs the Transpiler on each. The Transpiler swaps matching 8 and -8
 * constants for calls to Depth, NegativeDepth or Height. The limits are read through those calls
 * every time the patched code runs, so a setting change applies without repatching.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace FreeCamBuildAndTerrainTweaks
{
    internal static class Digging
    {
        private const float VanillaDepth = 8f;

        internal static float Depth()
        {
            if (!Sync.Get(Plugin.DeeperDigging))
            {
                return VanillaDepth;
            }

            // Mathf.Max keeps the result at least 8 m: a configured 5 still gives 8, and 20 gives
            // 20.
            return Mathf.Max(VanillaDepth, Sync.Get(Plugin.MaxDigDepth));
        }

        internal static float NegativeDepth()
        {
            // Lets a -8 constant become a single argument-free call that still leaves one negative
            // float on the stack.
            return -Depth();
        }

        internal static float Height()
        {
            if (!Sync.Get(Plugin.HigherRaising))
            {
                return VanillaDepth;
            }

            return Mathf.Max(VanillaDepth, Sync.Get(Plugin.MaxRaiseHeight));
        }

        // The 8 m limits are float literals in the IL, so a transpiler swaps each one for a call.
        [HarmonyPatch]
        private static class TerrainComp_Limits_Patch
        {
            private static readonly string[] Names = { "ApplyToHeightmap", "LevelTerrain", "RaiseTerrain", "SmoothTerrain" };

            private static IEnumerable<MethodBase> TargetMethods()
            {
                foreach (string name in Names)
                {
                    MethodBase m = AccessTools.Method(typeof(TerrainComp), name);
                    // Names that AccessTools can't find are skipped, so only the methods that
                    // exist get patched.
                    if (m != null)
                    {
                        yield return m;
                    }
                }
            }

            // -8 becomes NegativeDepth, 8 before a subtraction becomes Depth, and 8 before an addition
            // or a call becomes Height. Other uses of 8 are left unchanged.
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
            {
                List<CodeInstruction> code = new List<CodeInstruction>(instructions);
                MethodInfo depth = AccessTools.Method(typeof(Digging), nameof(Digging.Depth));
                MethodInfo negative = AccessTools.Method(typeof(Digging), nameof(Digging.NegativeDepth));
                MethodInfo height = AccessTools.Method(typeof(Digging), nameof(Digging.Height));
                int changed = 0;

                for (int i = 0; i < code.Count; i++)
                {
                    if (code[i].opcode != OpCodes.Ldc_R4)
                    {
                        continue;
                    }

                    // Only ldc.r4 instructions that carry a float operand are examined.
                    if (!(code[i].operand is float value)) { continue; }

                    if (value == -VanillaDepth)
                    {
                        // The instruction is edited in place rather than replaced, so labels and
                        // exception blocks attached to it are kept. The stack effect also stays
                        // the same, since both forms push one float.
                        code[i].opcode = OpCodes.Call;
                        code[i].operand = negative;
                        changed++;
                        continue;
                    }

                    // An 8 in the last instruction has no following opcode to classify, so it is
                    // left alone.
                    if (value != VanillaDepth || i + 1 >= code.Count)
                    {
                        continue;
                    }

                    OpCode next = code[i + 1].opcode;
                    if (next == OpCodes.Sub)
                    {
                        code[i].opcode = OpCodes.Call;
                        code[i].operand = depth;
                        changed++;
                    }
                    else if (next == OpCodes.Add || next == OpCodes.Call)
                    {
                        // For example, "8, call" and "8, add" both load Height, while "8, sub"
                        // loads Depth.
                        code[i].opcode = OpCodes.Call;
                        code[i].operand = height;
                        changed++;
                    }
                }

                // A count of 0 means no matching constant was found in that method, and the method
                // runs as before.
                Plugin.Log.LogInfo($"Dig depth: changed {changed} limit(s) in TerrainComp.{original.Name}");
                return code;
            }
        }
    }
}
