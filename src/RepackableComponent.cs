/*
 * Adds a "Repack into Kit" button to the user menu while the rover is active. On click, it
 * replaces the rover with a ScoutRoverKit at the same position, carrying the rover's element and
 * temperature. Handlers are subscribed in OnSpawn and removed in OnCleanUp with the same
 * delegates. A second event refreshes the user menu so it is rebuilt against the current state.
 * IsShutDown gates both showing the button and acting on the click.
 */
using System;
using Klei.AI;
using UnityEngine;
namespace SuperRover{
    public class RepackableComponent : KMonoBehaviour
{
	/// <summary>
	/// A single static delegate shared by all instances, so Subscribe and Unsubscribe receive the
	/// same handler object.
	/// </summary>
	private static readonly EventSystem.IntraObjectHandler<RepackableComponent> OnRefreshUserMenuDelegate = new EventSystem.IntraObjectHandler<RepackableComponent>(delegate(RepackableComponent comp, object data)
	{
		comp.OnRefreshUserMenu(data);
	});

	protected override void OnSpawn()
	{
		base.OnSpawn();
		Subscribe<RepackableComponent>(493375141, OnRefreshUserMenuDelegate);
		Subscribe(1623392196, OnDiedRefresh);
	}

	protected override void OnCleanUp()
	{
		Unsubscribe<RepackableComponent>(493375141, OnRefreshUserMenuDelegate, false);
		Unsubscribe(1623392196, OnDiedRefresh);
		base.OnCleanUp();
	}

	private void OnDiedRefresh(object data)
	{
		if (Game.Instance != null && Game.Instance.userMenu != null)
		{
			Game.Instance.userMenu.Refresh(gameObject);
		}
	}

	/// <summary>
	/// Returns true when the object is tagged Dead, is not operational, has a battery amount at or
	/// below 0, or is not in LiveRobotsIdentities. Only a listed live robot counts as active.
	/// </summary>
	public bool IsShutDown()
	{
		if (gameObject.HasTag(GameTags.Dead))
		{
			return true;
		}
		Operational operational = GetComponent<Operational>();
		if (operational != null && !operational.IsOperational)
		{
			return true;
		}
		// A missing battery amount does not by itself count as shut down.
		AmountInstance batteryAmount = Db.Get().Amounts.InternalChemicalBattery.Lookup(gameObject);
		if (batteryAmount != null && batteryAmount.value <= 0f)
		{
			return true;
		}
		foreach (RobotAi.Instance robot in Components.LiveRobotsIdentities.Items)
		{
			if (robot != null && robot.gameObject == gameObject)
			{
				return false;
			}
		}
		return true;
	}

	private void OnRefreshUserMenu(object data)
	{
		if (!IsShutDown())
		{
			Game.Instance.userMenu.AddButton(gameObject, new KIconButtonMenu.ButtonInfo("action_empty_contents", "Repack into Kit", OnRepackClicked, Action.NumActions, null, null, null, "Pack this Rover safely back into a transportable Kit.", true), 2f);
		}
	}

	private void OnRepackClicked()
	{
		try
		{
			// State is rechecked at click time because it may have changed since the menu was
			// built.
			if (!IsShutDown())
			{
				Vector3 pos = transform.position;
				GameObject prefab = Assets.GetPrefab((Tag)"ScoutRoverKit");
				if (prefab != null)
				{
					GameObject kit = GameUtil.KInstantiate(prefab, pos, Grid.SceneLayer.Ore);
					if (kit != null)
					{
						PrimaryElement kitElement = kit.GetComponent<PrimaryElement>();
						PrimaryElement roverElement = GetComponent<PrimaryElement>();
						if (kitElement != null && roverElement != null)
						{
							kitElement.ElementID = roverElement.ElementID;
							kitElement.Temperature = roverElement.Temperature;
						}
						kit.SetActive(true);
					}
				}
				// Marking the drop as done before destroying keeps
				// RoverDeathDropComponent.OnCleanUp from also spawning metal.
				RoverDeathDropComponent deathDrop = GetComponent<RoverDeathDropComponent>();
				if (deathDrop != null)
				{
					deathDrop.dropped = true;
				}
				// The rover is destroyed even when the kit prefab or instance is missing.
				Util.KDestroyGameObject(gameObject);
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("[SuperRover] Repack failed: " + ex.ToString());
		}
	}
}
}
