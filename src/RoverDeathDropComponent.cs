using System;
using UnityEngine;
namespace SuperRover{
    public class RoverDeathDropComponent : KMonoBehaviour
{
	public bool dropped;

	protected override void OnSpawn()
	{
		base.OnSpawn();
		((KMonoBehaviour)this).Subscribe(1623392196, (Action<object>)OnDied);
		Butcherable component = ((Component)this).GetComponent<Butcherable>();
		if ((UnityEngine.Object)component != (UnityEngine.Object)null)
		{
			UnityEngine.Object.Destroy((UnityEngine.Object)component);
		}
	}

	private void OnDied(object data)
	{
		SpawnMetal();
	}

	protected override void OnCleanUp()
	{
		if (!dropped && !App.IsExiting && !Game.IsQuitting() && !KMonoBehaviour.isLoadingScene && (UnityEngine.Object)Game.Instance != (UnityEngine.Object)null)
		{
			SpawnMetal();
		}
		base.OnCleanUp();
	}

	private void SpawnMetal()
	{
		if (!dropped)
		{
			dropped = true;
			PrimaryElement component = ((Component)this).GetComponent<PrimaryElement>();
			SimHashes id = ((!((UnityEngine.Object)component != (UnityEngine.Object)null) || component.ElementID == (SimHashes)976099455 || component.ElementID == SimHashes.Vacuum) ? SimHashes.Steel : component.ElementID);
			Vector3 position = ((Component)this).transform.position;
			GameObject prefab = Assets.GetPrefab(id.CreateTag());
			GameObject val = GameUtil.KInstantiate(prefab, position, Grid.SceneLayer.Ore, (string)null, 0);
			if ((UnityEngine.Object)val != (UnityEngine.Object)null)
			{
				PrimaryElement component2 = val.GetComponent<PrimaryElement>();
				if ((UnityEngine.Object)component2 != (UnityEngine.Object)null)
				{
					component2.Mass = 50f;
					component2.Temperature = ((!((UnityEngine.Object)component != (UnityEngine.Object)null)) ? 293f : component.Temperature);
				}
				val.SetActive(true);
			}
		}
	}
}
}
