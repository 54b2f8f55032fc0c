/*
 * Prefix on Debug.Assert(bool, object) that suppresses only failed asserts whose message equals
 * "openOrderCount invalid"; passing asserts and other messages run normally.
 */
using HarmonyLib;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(Debug), "Assert", new System.Type[] { typeof(bool), typeof(object) })]
public static class Debug_Assert_Patch
{
	private static string msg = "openOrderCount invalid";

	public static bool Prefix(bool condition, object message)
	{
		if (condition)
		{
			return true;
		}
		if (message != null && message.Equals(msg))
		{
			return false;
		}
		return true;
	}
}
}
