using HarmonyLib;

namespace SuperRover
{
    /// <summary>
    /// After the database is initialized, reset the rover count and replace the disabled
    /// chore groups of robot traits with the groups denied by the current settings.
    /// </summary>
    [HarmonyPatch(typeof(Db), "Initialize")]
    public class Db_Initialize_Patch
    {
        public static void Postfix(Db __instance)
        {
            // The count is reset on every database initialization, so a reload starts it from
            // zero.
            ScoutRoverCountComp.Count = 0;
            var cfg = Config.Cached;
            foreach (var trait in __instance.traits.resources) {
                // Any id containing "Bot" or "Rover" matches, not just the two exact ids.
                if (trait.Id == "Robot" || trait.Id == "ScoutBotBaseTrait" || trait.Id.Contains("Bot") || trait.Id.Contains("Rover")) {
                    // The trait's own disabled groups are discarded. Only the groups denied by the
                    // settings end up disabled.
                    trait.disabledChoreGroups = new ChoreGroup[0];
                    var deny = new System.Collections.Generic.List<ChoreGroup>();
                    if (!cfg.AllowResearch)  deny.Add(__instance.ChoreGroups.Research);
                    if (!cfg.AllowCooking)   deny.Add(__instance.ChoreGroups.Cook);
                    if (!cfg.AllowOperating) deny.Add(__instance.ChoreGroups.MachineOperating);
                    trait.disabledChoreGroups = deny.ToArray();
                }
            }
        }
    }
}
