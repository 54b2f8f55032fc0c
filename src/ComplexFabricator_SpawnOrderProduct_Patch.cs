/*
 * Postfix on ComplexFabricator.SpawnOrderProduct that, for recipes whose id contains
 * "ScoutRoverKit", sets the first spawned product to the element of the recipe's first ingredient.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(ComplexFabricator), "SpawnOrderProduct")]
public class ComplexFabricator_SpawnOrderProduct_Patch
{
	public static void Postfix(ComplexRecipe recipe, ref List<GameObject> __result)
	{
		if (recipe != null && recipe.id != null && recipe.id.Contains("ScoutRoverKit") && __result != null && __result.Count > 0 && recipe.ingredients != null && recipe.ingredients.Length > 0)
		{
			GameObject kit = __result[0];
			if (kit != null)
			{
				PrimaryElement primaryElement = kit.GetComponent<PrimaryElement>();
				if (primaryElement != null)
				{
					Element element = ElementLoader.GetElement(recipe.ingredients[0].material);
					if (element != null)
					{
						primaryElement.ElementID = element.id;
						// Mass is fixed at 100 whatever the ingredient amounts; the other spawned
						// items are left untouched.
						primaryElement.Mass = 100f;
					}
				}
			}
		}
	}
}
}
