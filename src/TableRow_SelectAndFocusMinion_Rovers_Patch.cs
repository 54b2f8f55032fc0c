using HarmonyLib;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(TableRow), "SelectAndFocusMinion")]
public static class TableRow_SelectAndFocusMinion_Rovers_Patch
{
	public static bool Prefix(TableRow __instance)
	{
		RoverAssignablesProxy roverAssignablesProxy = __instance.GetIdentity() as RoverAssignablesProxy;
		if ((Object)roverAssignablesProxy == (Object)null || (Object)roverAssignablesProxy.rover == (Object)null)
		{
			return true;
		}
		KSelectable component = ((Component)roverAssignablesProxy.rover).GetComponent<KSelectable>();
		if ((Object)component != (Object)null && (Object)SelectTool.Instance != (Object)null)
		{
			SelectTool.Instance.SelectAndFocus(roverAssignablesProxy.rover.transform.GetPosition(), component, new Vector3(8f, 0f, 0f));
		}
		return false;
	}
}
}
