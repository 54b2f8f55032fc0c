using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SuperRover
{
    // Guard KBatchGroupData.GetAnim against out-of-range anim indices: instead of letting
    // the original throw, return the first anim (if there is one) and skip the original.
    [HarmonyPatch(typeof(KBatchGroupData), "GetAnim")]
    public class KBatchGroupData_GetAnim_Patch
    {
        /// <summary>
        /// Looked up once. If the field is not found, the prefix always falls through to the
        /// original.
        /// </summary>
        private static FieldInfo animsField =
            typeof(KBatchGroupData).GetField("<anims>k__BackingField",
                BindingFlags.Instance | BindingFlags.NonPublic);

        public static bool Prefix(KBatchGroupData __instance, int anim, ref KAnim.Anim __result)
        {
            if (animsField != null)
            {
                var animsObj = animsField.GetValue(__instance);
                if (animsObj is System.Collections.IList list)
                {
                    if (anim < 0 || anim >= list.Count)
                    {
                        // With an empty list, __result keeps its default value, but the original
                        // is still skipped.
                        if (list.Count > 0) __result = (KAnim.Anim)list[0];
                        return false;
                    }
                }
            }
            // Run the original when the index is in range or the anims could not be read as a
            // list.
            return true;
        }
    }
}
