/*
 * Transpiler on Workable.CompleteWork that replaces each call to
 * MinionResume.AddExperienceWithAptitude with SafeAddExperienceWithAptitude, which does nothing
 * when the resume is null. If either method cannot be found, it logs a warning and returns the
 * instructions unchanged.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
namespace SuperRover{
    [HarmonyPatch(typeof(Workable), "CompleteWork")]
public class Workable_CompleteWork_Patch
{
	/// <summary>
	/// Static, with the instance as its first parameter, so its arguments line up with the stack of
	/// the replaced instance call.
	/// </summary>
	public static void SafeAddExperienceWithAptitude(MinionResume instance, string skillGroup, float multiplier, float aptitudeMultiplier)
	{
		if (instance != null)
		{
			instance.AddExperienceWithAptitude(skillGroup, multiplier, aptitudeMultiplier);
		}
	}

	public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		MethodInfo targetMethod = typeof(MinionResume).GetMethod("AddExperienceWithAptitude", BindingFlags.Instance | BindingFlags.Public);
		MethodInfo proxyMethod = typeof(Workable_CompleteWork_Patch).GetMethod("SafeAddExperienceWithAptitude", BindingFlags.Static | BindingFlags.Public);
		if (targetMethod == null)
		{
			Debug.LogWarning("[SuperRover] Target Method AddExperienceWithAptitude not found!");
		}
		if (proxyMethod == null)
		{
			Debug.LogWarning("[SuperRover] Proxy Method SafeAddExperienceWithAptitude not found!");
		}
		if (targetMethod != null && proxyMethod != null)
		{
			return Transpilers.MethodReplacer(instructions, targetMethod, proxyMethod);
		}
		return instructions;
	}
}
}
