using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
namespace SuperRover{
    [HarmonyPatch(typeof(Workable), "CompleteWork")]
public class Workable_CompleteWork_Patch
{
	public static void SafeAddExperienceWithAptitude(MinionResume instance, string skillGroup, float multiplier, float aptitudeMultiplier)
	{
		if ((UnityEngine.Object)instance != (UnityEngine.Object)null)
		{
			instance.AddExperienceWithAptitude(skillGroup, multiplier, aptitudeMultiplier);
		}
	}

	public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		MethodInfo method = typeof(MinionResume).GetMethod("AddExperienceWithAptitude", BindingFlags.Instance | BindingFlags.Public);
		MethodInfo method2 = typeof(Workable_CompleteWork_Patch).GetMethod("SafeAddExperienceWithAptitude", BindingFlags.Static | BindingFlags.Public);
		if (method == null)
		{
			Debug.LogWarning("[SuperRover] Target Method AddExperienceWithAptitude not found!");
		}
		if (method2 == null)
		{
			Debug.LogWarning("[SuperRover] Proxy Method SafeAddExperienceWithAptitude not found!");
		}
		if (method != null && method2 != null)
		{
			return Transpilers.MethodReplacer(instructions, method, method2);
		}
		return instructions;
	}
}
}
