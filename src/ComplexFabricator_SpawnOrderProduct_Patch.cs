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
			GameObject gameObject = __result[0];
			if ((Object)gameObject != (Object)null)
			{
				PrimaryElement component = gameObject.GetComponent<PrimaryElement>();
				if ((Object)component != (Object)null)
				{
					Element element = ElementLoader.GetElement(recipe.ingredients[0].material);
					if (element != null)
					{
						component.ElementID = element.id;
						component.Mass = 100f;
					}
				}
			}
		}
	}
}
}
