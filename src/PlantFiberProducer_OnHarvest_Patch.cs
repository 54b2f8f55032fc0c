/*
 * Replaces PlantFiberProducer.OnHarvest. Harvests completed by a worker with a MinionResume run
 * the original, and rover harvests spawn fiber by invoking the non-public SpawnPlantFiber. Every
 * other case, including a missing harvestable or worker, produces nothing. A finalizer also
 * swallows NullReferenceExceptions.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(PlantFiberProducer), "OnHarvest")]
public class PlantFiberProducer_OnHarvest_Patch
{
	public static bool Prefix(PlantFiberProducer __instance, object obj)
	{
		Harvestable harvestable = obj as Harvestable;
		if (harvestable == null || harvestable.completed_by == null)
		{
			return false;
		}
		GameObject worker = harvestable.completed_by.gameObject;
		if (worker.GetComponent<MinionResume>() != null)
		{
			return true;
		}
		// Rovers are recognised either by ModUtil.IsRover or by a game object name containing
		// "ScoutRover".
		if (ModUtil.IsRover(worker) || worker.name.Contains("ScoutRover"))
		{
			MethodInfo method = typeof(PlantFiberProducer).GetMethod("SpawnPlantFiber", BindingFlags.Instance | BindingFlags.NonPublic);
			if (method != null)
			{
				method.Invoke(__instance, null);
			}
		}
		// Returning false skips the original for rover and non-rover workers alike.
		return false;
	}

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
