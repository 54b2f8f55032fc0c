// Stand-in for the other mod CrittersShedFurOnBrush (not the real mod): a groomed critter sheds fur,
// credited to the duplicant who groomed it.
using HarmonyLib;
using UnityEngine;

namespace CrittersShedFurOnBrush
{
    public class Mod : KMod.UserMod2 { }

    public class Patches
    {
        [HarmonyPatch(typeof(RanchStationConfig), "ConfigureBuildingTemplate")]
        public class AddSheddingToGroomStation
        {
            public static void Postfix(GameObject go)
            {
                go.GetComponent<RanchStation>().OnRanchCompleteCb += (creature, worker) =>
                    Debug.Log("[CrittersShedFurOnBrush] " + creature.name + " shed fur, brushed by "
                        + worker.GetComponent<MinionIdentity>().GetProperName());
            }
        }
    }
}
