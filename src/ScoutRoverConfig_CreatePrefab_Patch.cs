/*
 * Postfix on ScoutRoverConfig.CreatePrefab that adds the mod's components to the rover prefab and
 * registers attributes in Modifiers.initialAttributes. It also fills the battery amount to its
 * maximum and assigns ModUtil's disabled chore groups to each initial trait. Attribute ids are
 * added only if absent, so the fixed list and DUPLICANTSTATS.ALL_ATTRIBUTES can overlap without
 * duplicates.
 */
using HarmonyLib;
using Klei.AI;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(ScoutRoverConfig), "CreatePrefab")]
public class ScoutRoverConfig_CreatePrefab_Patch
{
	public static void Postfix(GameObject __result)
	{
		__result.AddOrGet<InfiniteBatteryComponent>();
		__result.AddOrGet<RoverRechargeGuard>();
		__result.AddOrGet<RoverDiagnostics>();
		__result.AddOrGet<ScoutRoverCountComp>();
		__result.AddOrGet<RoverDeathDropComponent>();
		__result.AddOrGet<Effects>();
		__result.AddOrGet<Traits>();
		__result.AddOrGet<AttributeLevels>();
		__result.AddOrGet<Navigator>();
		Modifiers modifiers = __result.AddOrGet<Modifiers>();
		if (modifiers != null)
		{
			// The lists are created when null so that AddAttribute can call Contains and Add on
			// them.
			if (modifiers.initialAmounts == null)
			{
				modifiers.initialAmounts = new List<string>();
			}
			if (modifiers.initialAttributes == null)
			{
				modifiers.initialAttributes = new List<string>();
			}
			foreach (string id in new string[] { "Learning", "Machinery", "Construction", "Botanist", "Athletics", "Art" })
			{
				AddAttribute(modifiers, id);
			}
			// A failure while enumerating ALL_ATTRIBUTES is ignored, keeping the six fixed ids.
			try
			{
				foreach (string id in TUNING.DUPLICANTSTATS.ALL_ATTRIBUTES)
				{
					AddAttribute(modifiers, id);
				}
			}
			catch (Exception)
			{
			}
		}
		// When the battery lookup returns null, the battery value is left as it is.
		AmountInstance amountInstance = Db.Get().Amounts.InternalChemicalBattery.Lookup(__result);
		if (amountInstance != null)
		{
			amountInstance.value = amountInstance.GetMax();
		}
		__result.AddOrGet<RoverTraitsComponent>();
		__result.AddOrGet<RepackableComponent>();
		__result.AddOrGet<UserNameable>();
		__result.AddOrGet<RoverRowLink>();
		try
		{
			if (modifiers != null && modifiers.initialTraits != null)
			{
				foreach (string traitId in modifiers.initialTraits)
				{
					Trait trait = Db.Get().traits.TryGet(traitId);
					if (trait != null)
					{
						trait.disabledChoreGroups = ModUtil.ModDisabledChoreGroups();
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Failures in the trait loop are only logged; the prefab changes made above remain.
			Debug.LogWarning("[SuperRover] rover trait groups: " + ex.Message);
		}
	}

	private static void AddAttribute(Modifiers modifiers, string id)
	{
		if (!modifiers.initialAttributes.Contains(id))
		{
			modifiers.initialAttributes.Add(id);
		}
	}
}
}
