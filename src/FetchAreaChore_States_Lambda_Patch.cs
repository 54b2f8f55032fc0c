/*
 * Chooses a patch target through TargetMethod: the first method of FetchAreaChore.States whose
 * name contains "<InitializeStates>b__" and whose instructions have an operand whose text mentions
 * KBatchedAnimTracker.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch]
public class FetchAreaChore_States_Lambda_Patch
{
	public static MethodBase TargetMethod()
	{
		MethodInfo[] methods = typeof(FetchAreaChore.States).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		foreach (MethodInfo methodInfo in methods)
		{
			if (methodInfo.Name.Contains("<InitializeStates>b__"))
			{
				// A method whose instructions cannot be read is skipped. If no method matches,
				// null is returned as the target.
				try
				{
					foreach (CodeInstruction instruction in PatchProcessor.GetOriginalInstructions(methodInfo))
					{
						if (instruction.operand != null && instruction.operand.ToString().Contains("KBatchedAnimTracker"))
						{
							return methodInfo;
						}
					}
				}
				catch
				{
				}
			}
		}
		return null;
	}
}
}
