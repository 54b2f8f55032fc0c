/*
 * Prefix on TableRow.SelectAndFocusMinion that handles rows whose identity is a
 * RoverAssignablesProxy with a rover. It selects and focuses that rover with an (8, 0, 0) offset
 * and skips the original; other rows run normally.
 */
using HarmonyLib;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(TableRow), "SelectAndFocusMinion")]
public static class TableRow_SelectAndFocusMinion_Rovers_Patch
{
	public static bool Prefix(TableRow __instance)
	{
		RoverAssignablesProxy roverAssignablesProxy = __instance.GetIdentity() as RoverAssignablesProxy;
		if (roverAssignablesProxy == null || roverAssignablesProxy.rover == null)
		{
			return true;
		}
		KSelectable selectable = roverAssignablesProxy.rover.GetComponent<KSelectable>();
		if (selectable != null && SelectTool.Instance != null)
		{
			SelectTool.Instance.SelectAndFocus(roverAssignablesProxy.rover.transform.GetPosition(), selectable, new Vector3(8f, 0f, 0f));
		}
		// The original is skipped even if the rover has no KSelectable or SelectTool.Instance is
		// null.
		return false;
	}
}
}
