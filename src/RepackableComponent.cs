using System;
using Klei.AI;
using UnityEngine;
namespace SuperRover{
    public class RepackableComponent : KMonoBehaviour
{
	private static readonly EventSystem.IntraObjectHandler<RepackableComponent> OnRefreshUserMenuDelegate = new EventSystem.IntraObjectHandler<RepackableComponent>(delegate(RepackableComponent comp, object data)
	{
		comp.OnRefreshUserMenu(data);
	});

	protected override void OnSpawn()
	{
		base.OnSpawn();
		((KMonoBehaviour)this).Subscribe<RepackableComponent>(493375141, OnRefreshUserMenuDelegate);
		((KMonoBehaviour)this).Subscribe(1623392196, (Action<object>)OnDiedRefresh);
	}

	protected override void OnCleanUp()
	{
		((KMonoBehaviour)this).Unsubscribe<RepackableComponent>(493375141, OnRefreshUserMenuDelegate, false);
		((KMonoBehaviour)this).Unsubscribe(1623392196, (Action<object>)OnDiedRefresh);
		base.OnCleanUp();
	}

	private void OnDiedRefresh(object data)
	{
		if ((UnityEngine.Object)Game.Instance != (UnityEngine.Object)null && Game.Instance.userMenu != null)
		{
			Game.Instance.userMenu.Refresh(((Component)this).gameObject);
		}
	}

	public bool IsShutDown()
	{
		if (((Component)this).gameObject.HasTag(GameTags.Dead))
		{
			return true;
		}
		Operational component = ((Component)this).GetComponent<Operational>();
		if ((UnityEngine.Object)component != (UnityEngine.Object)null && !component.IsOperational)
		{
			return true;
		}
		AmountInstance batteryAmount = Db.Get().Amounts.InternalChemicalBattery.Lookup(((Component)this).gameObject);
		if (batteryAmount != null && batteryAmount.value <= 0f)
		{
			return true;
		}
		foreach (RobotAi.Instance item in Components.LiveRobotsIdentities.Items)
		{
			if (item != null && (UnityEngine.Object)((StateMachine.Instance)item).gameObject == (UnityEngine.Object)((Component)this).gameObject)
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
			Game.Instance.userMenu.AddButton(((Component)this).gameObject, new KIconButtonMenu.ButtonInfo("action_empty_contents", "Repack into Kit", OnRepackClicked, Action.NumActions, (Action<GameObject>)null, (Action<KIconButtonMenu.ButtonInfo>)null, (Texture)null, "Pack this Rover safely back into a transportable Kit.", true), 2f);
		}
	}

	private void OnRepackClicked()
	{
		try
		{
			if (!IsShutDown())
			{
				Vector3 pos = ((Component)this).transform.position;
				GameObject prefab = Assets.GetPrefab((Tag)"ScoutRoverKit");
				if ((UnityEngine.Object)prefab != (UnityEngine.Object)null)
				{
					GameObject val = GameUtil.KInstantiate(prefab, pos, Grid.SceneLayer.Ore, (string)null, 0);
					if ((UnityEngine.Object)val != (UnityEngine.Object)null)
					{
						PrimaryElement component = val.GetComponent<PrimaryElement>();
						PrimaryElement component2 = ((Component)this).GetComponent<PrimaryElement>();
						if ((UnityEngine.Object)component != (UnityEngine.Object)null && (UnityEngine.Object)component2 != (UnityEngine.Object)null)
						{
							component.ElementID = component2.ElementID;
							component.Temperature = component2.Temperature;
						}
						val.SetActive(true);
					}
				}
				RoverDeathDropComponent component3 = ((Component)this).GetComponent<RoverDeathDropComponent>();
				if ((UnityEngine.Object)component3 != (UnityEngine.Object)null)
				{
					component3.dropped = true;
				}
				Util.KDestroyGameObject(((Component)this).gameObject);
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning((object)("[SuperRover] Repack failed: " + ((object)ex).ToString()));
		}
	}
}
}
