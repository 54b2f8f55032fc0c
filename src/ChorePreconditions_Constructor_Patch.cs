/*
 * Lets the mod's rovers take Duplicant chores by wrapping the stock chore preconditions as soon as
 * their container is built. The skill, minion, robot and bionic checks each become "override or
 * original" via PatchPrecondition. The permission check is replaced outright for rovers and keeps
 * its original delegate for everyone else. Each wrapper captures the delegate assigned by the
 * constructor.
 */
using HarmonyLib;
using TUNING;
using UnityEngine;
using Klei.AI;

namespace SuperRover
{
    [HarmonyPatch(typeof(ChorePreconditions), MethodType.Constructor)]
    public class ChorePreconditions_Constructor_Patch
    {
        public static void Postfix(ChorePreconditions __instance)
        {
            // Rovers pass the skill-perk check (when building restrictions are removed)
            // and the minion/robot/bionic checks, unless the mod denies them the chore.
            PatchPrecondition(ref __instance.HasSkillPerk, delegate(ref Chore.Precondition.Context c, object d) {
                return Config.Cached.RemoveBuildingRestrictions && ModUtil.IsRover(ref c) && ModUtil.RoverMayTake(ref c);
            });

            PatchPrecondition(ref __instance.IsMinion, delegate(ref Chore.Precondition.Context c, object d) {
                return ModUtil.IsRover(ref c) && ModUtil.RoverMayTake(ref c);
            });

            PatchPrecondition(ref __instance.IsNotARobot, delegate(ref Chore.Precondition.Context c, object d) {
                return ModUtil.IsRover(ref c) && ModUtil.RoverMayTake(ref c);
            });

            PatchPrecondition(ref __instance.IsNotABionic, delegate(ref Chore.Precondition.Context c, object d) {
                    return ModUtil.IsRover(ref c) && ModUtil.RoverMayTake(ref c);
                });

            // The stock delegate is captured before reassignment and closed over, so non-rovers
            // get the unchanged result. A missing original reads as not permitted. Rovers never
            // reach the original at all.
            var origPermitted = __instance.IsPermitted.fn;
            __instance.IsPermitted.fn = delegate(ref Chore.Precondition.Context context, object data) {
                if (!ModUtil.IsRover(ref context))
                    return origPermitted != null && origPermitted(ref context, data);
                // Mod denylist first (deny list wins), then the chore-group override.
                return ModUtil.RoverMayTake(ref context) && ModUtil.PermittedByPlayer(ref context);
            };
        }

        static void PatchPrecondition(ref Chore.Precondition pc, PreconFn overrideFn)
        {
            var orig = pc.fn;
            // The override runs first, and a true result skips the original. When it is false, the
            // result is whatever the original returns, or false if there was none.
            pc.fn = delegate(ref Chore.Precondition.Context context, object data) {
                if (overrideFn(ref context, data))
                    return true;
                return orig != null && orig(ref context, data);
            };
        }

        delegate bool PreconFn(ref Chore.Precondition.Context context, object data);
    }
}
