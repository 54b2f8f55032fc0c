/*
 * Spawns mass 50 of the rover's element at its position when the handled event fires or the object
 * is cleaned up. The dropped flag limits this to once per rover. Any Butcherable is removed on
 * spawn. On cleanup, the drop is skipped while the app is exiting, the game is quitting or a scene
 * is loading.
 */
using System;
using UnityEngine;
namespace SuperRover{
    public class RoverDeathDropComponent : KMonoBehaviour
{
	/// <summary>
	/// Set by SpawnMetal and by RepackableComponent before it destroys the rover, so a repacked
	/// rover drops nothing.
	/// </summary>
	public bool dropped;

	protected override void OnSpawn()
	{
		base.OnSpawn();
		Subscribe(1623392196, OnDied);
		Butcherable butcherable = GetComponent<Butcherable>();
		if (butcherable != null)
		{
			UnityEngine.Object.Destroy(butcherable);
		}
	}

	private void OnDied(object data)
	{
		SpawnMetal();
	}

	protected override void OnCleanUp()
	{
		if (!dropped && !App.IsExiting && !Game.IsQuitting() && !KMonoBehaviour.isLoadingScene && Game.Instance != null)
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
			PrimaryElement roverElement = GetComponent<PrimaryElement>();
			// Falls back to Steel when there is no PrimaryElement or its element is Unobtanium or
			// Vacuum.
			SimHashes id = ((roverElement == null || roverElement.ElementID == SimHashes.Unobtanium || roverElement.ElementID == SimHashes.Vacuum) ? SimHashes.Steel : roverElement.ElementID);
			Vector3 position = transform.position;
			GameObject prefab = Assets.GetPrefab(id.CreateTag());
			GameObject metal = GameUtil.KInstantiate(prefab, position, Grid.SceneLayer.Ore);
			if (metal != null)
			{
				PrimaryElement metalElement = metal.GetComponent<PrimaryElement>();
				if (metalElement != null)
				{
					metalElement.Mass = 50f;
					// Temperature is copied from the rover, or set to 293 when it has no
					// PrimaryElement.
					metalElement.Temperature = (roverElement == null ? 293f : roverElement.Temperature);
				}
				metal.SetActive(true);
			}
		}
	}
}
}
