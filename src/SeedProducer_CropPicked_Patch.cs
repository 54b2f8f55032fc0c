/*
 * Finalizer on SeedProducer.CropPicked that swallows NullReferenceExceptions and passes every
 * other exception through.
 */
using HarmonyLib;
using System;
namespace SuperRover{
    [HarmonyPatch(typeof(SeedProducer), "CropPicked")]
public class SeedProducer_CropPicked_Patch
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
