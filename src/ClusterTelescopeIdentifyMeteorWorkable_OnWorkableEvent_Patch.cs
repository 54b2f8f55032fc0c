/*
 * Harmony finalizer on the meteor-identify workable's OnWorkableEvent that swallows
 * NullReferenceExceptions and passes every other exception through unchanged.
 */
using HarmonyLib;
using System;
namespace SuperRover{
    [HarmonyPatch(typeof(ClusterTelescope.ClusterTelescopeIdentifyMeteorWorkable), "OnWorkableEvent")]
public class ClusterTelescopeIdentifyMeteorWorkable_OnWorkableEvent_Patch
{
	public static Exception Finalizer(Exception __exception)
	{
		if (__exception is NullReferenceException)
		{
			return null;
		}
		return __exception;
	}
}
}
