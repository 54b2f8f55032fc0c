/*
 * Checks the Scout Rover Kit lifecycle. Kits deploy rovers through the user menu up to the
 * MaxRovers cap, loose kits deploy themselves, and a floor icon follows a kit. A rover can be
 * repacked into a kit, and a destroyed rover drops metal. Kit spawns a kit with a chosen element
 * and temperature. Menu refreshes the game's user menu for an object and returns its buttons, or
 * an empty list when it has none.
 */
using System.Collections.Generic;
using System.Linq;
using Klei.AI;
using SuperRover;
using UnityEngine;
using Xunit;

public class KitTests
{
    static GameObject Kit(SimHashes element, float x, float temperature = 300f)
    {
        GameObject kit = GameHost.Spawn("ScoutRoverKit", new Vector3(x, 5f, 0f));
        kit.GetComponent<PrimaryElement>().ElementID = element;
        kit.GetComponent<PrimaryElement>().Temperature = temperature;
        return kit;
    }

    static List<KIconButtonMenu.ButtonInfo> Menu(GameObject go)
    {
        Game.Instance.userMenu.Refresh(go);
        return Game.Instance.userMenu.buttons.TryGetValue(go, out var list) ? list : new List<KIconButtonMenu.ButtonInfo>();
    }

    [Fact]
    public void KitsDeployRoversUpToTheCap()
    {
        TestGame.Start("{ \"MaxRovers\": 2 }");
        // There are three gold kits and a cap of two: the first two deploy and are used up, the
        // third shows "Max reached", and a direct DeployRover call only logs the block and leaves
        // that kit in place.
        GameObject[] kits = { Kit(SimHashes.Gold, 3f, 310f), Kit(SimHashes.Gold, 6f), Kit(SimHashes.Gold, 9f) };
        foreach (GameObject kit in kits) Assert.Equal("Deploy Rover", Menu(kit).Single().text);
        Menu(kits[0]).Single().onClick();
        Menu(kits[1]).Single().onClick();
        List<GameObject> rovers = GameHost.Find("ScoutRover");
        Assert.Equal(2, rovers.Count);
        Assert.True(kits[0] == null && kits[1] == null);
        // The first rover takes the first kit's x of 3 and its temperature of 310.
        Assert.Equal(3f, rovers[0].transform.position.x);
        Assert.Equal(310f, rovers[0].GetComponent<PrimaryElement>().Temperature);
        Assert.All(rovers, r => Assert.Equal(SimHashes.Gold, r.GetComponent<PrimaryElement>().ElementID));
        Assert.Equal("Max reached", Menu(kits[2]).Single().text);
        int mark = GameHost.log.Count;
        kits[2].GetComponent<ScoutRoverKitComp>().DeployRover();
        Assert.Contains(TestGame.LogSince(mark), l => l.Contains("Deployment blocked: Max Rover limit (2) reached."));
        Assert.True(kits[2] != null);
    }

    [Fact]
    public void CapRulesAndTheElementCarriedOver()
    {
        // MaxRovers -1 is expected to mean no cap: three rovers already exist, both kits still
        // deploy, and the working count reaches 5.
        TestGame.Start("{ \"MaxRovers\": -1 }");
        for (int i = 0; i < 3; i++) TestGame.Rover();
        GameObject unobtanium = Kit(SimHashes.Unobtanium, 4f), vacuum = Kit(SimHashes.Vacuum, 8f);
        Assert.False(unobtanium.GetComponent<ScoutRoverKitComp>().IsPopulationLimitReached());
        unobtanium.GetComponent<ScoutRoverKitComp>().DeployRover();
        vacuum.GetComponent<ScoutRoverKitComp>().DeployRover();
        // Every rover, including the three spawned directly, is expected to be Steel, so a kit of
        // Unobtanium or Vacuum does not pass its element on.
        Assert.All(GameHost.Find("ScoutRover"), r => Assert.Equal(SimHashes.Steel, r.GetComponent<PrimaryElement>().ElementID));
        Assert.Equal(5, ScoutRoverKitComp.WorkingRovers());
        TestGame.Start("{ \"MaxRovers\": 1 }");
        GameObject kit = Kit(SimHashes.Iron, 4f);
        // With a cap of 1, the limit is not reached with no rovers and is reached once one rover
        // exists, since 1 of 1 counts as full.
        Assert.False(kit.GetComponent<ScoutRoverKitComp>().IsPopulationLimitReached());
        TestGame.Rover();
        Assert.True(kit.GetComponent<ScoutRoverKitComp>().IsPopulationLimitReached());
    }

    [Fact]
    public void WithoutARoverPrefabDeployOnlyWarns()
    {
        TestGame.Start();
        GameObject kit = Kit(SimHashes.Iron, 4f);
        // With the ScoutRover prefab removed, deploying is expected to log only a warning and keep
        // the kit.
        Assets.Prefabs.Remove(Assets.GetPrefab("ScoutRover"));
        int mark = GameHost.log.Count;
        kit.GetComponent<ScoutRoverKitComp>().DeployRover();
        Assert.Contains("[WARNING] [SuperRover] Deploy: the game has no Scout Rover (it needs Spaced Out!)", TestGame.LogSince(mark));
        Assert.True(kit != null);
    }

    [Fact]
    public void LooseKitsDeployThemselvesAndStoredKitsStayPacked()
    {
        // With AutoDeployKit on, a loose kit still exists at 1.4 s and is gone by 1.6 s. A stored
        // kit stays packed for 3 more seconds and deploys within 1.6 s of being dropped.
        TestGame.Start("{ \"AutoDeployKit\": true }");
        Storage storage = new GameObject("Locker").AddComponent<Storage>();
        storage.gameObject.SetActive(true);
        GameObject loose = Kit(SimHashes.Copper, 4f), stored = Kit(SimHashes.Copper, 8f);
        storage.Store(stored);
        GameHost.Run(1.4f);
        Assert.True(loose != null);
        GameHost.Run(0.2f);
        Assert.True(loose == null);
        Assert.Single(GameHost.Find("ScoutRover"));
        GameHost.Run(3f);
        Assert.True(stored != null);
        storage.Drop(stored);
        GameHost.Run(1.6f);
        Assert.True(stored == null);
        Assert.Equal(2, GameHost.Find("ScoutRover").Count);
    }

    [Fact]
    public void FloorIconFollowsALooseKit()
    {
        TestGame.Start();
        GameObject kit = Kit(SimHashes.Iron, 4f);
        // The icon object sits in CustomSpriteFollower's private detachedObject field, which is
        // read through Traverse.
        GameObject icon = HarmonyLib.Traverse.Create(kit.GetComponent<CustomSpriteFollower>()).Field("detachedObject").GetValue<GameObject>();
        SpriteRenderer renderer = icon.GetComponent<SpriteRenderer>();
        Assert.Equal("SuperRoverFloorIcon", icon.name);
        Assert.Same(AssetLoader.LoadCustomSprite(), renderer.sprite);
        Assert.Equal(0.2f, icon.transform.localScale.x);
        GameHost.Run(0.1f);
        // After one tick the icon sits 0.2 above the kit's y of 5, and the kit's own anim is
        // hidden.
        Assert.Equal(5.2f, icon.transform.position.y, 3);
        Assert.True(renderer.enabled);
        Assert.False(kit.GetComponent<KBatchedAnimController>().isVisible);
        Storage storage = new GameObject("Locker").AddComponent<Storage>();
        // Storing the kit hides the icon, and destroying the kit destroys the icon with it.
        storage.Store(kit);
        GameHost.Run(0.1f);
        Assert.False(renderer.enabled);
        Util.KDestroyGameObject(kit);
        Assert.True(icon == null);
    }

    [Fact]
    public void RepackGivesBackAKitOfTheRoverMetal()
    {
        TestGame.Start();
        GameObject rover = TestGame.Rover();
        // Setting Cobalt shows that the repacked kit takes the rover's metal; no loose Cobalt is
        // expected, so repacking drops no metal of its own.
        rover.GetComponent<PrimaryElement>().ElementID = SimHashes.Cobalt;
        KIconButtonMenu.ButtonInfo repack = Menu(rover).Single();
        Assert.Equal("Repack into Kit", repack.text);
        repack.onClick();
        Assert.True(rover == null);
        GameObject kit = GameHost.Find("ScoutRoverKit").Single();
        Assert.Equal(SimHashes.Cobalt, kit.GetComponent<PrimaryElement>().ElementID);
        Assert.Empty(GameHost.Find("Cobalt"));
    }

    [Fact]
    public void RepackIsOfferedOnlyToALivingWorkingRover()
    {
        TestGame.Start();
        GameObject flat = TestGame.Rover(), off = TestGame.Rover(), dead = TestGame.Rover();
        // A flat battery, a non-operational rover and a dead rover each get no menu buttons.
        Db.Get().Amounts.InternalChemicalBattery.Lookup(flat).value = 0f;
        off.AddComponent<Operational>().IsOperational = false;
        GameHost.Kill(dead);
        Assert.Empty(Menu(flat));
        Assert.Empty(Menu(off));
        Assert.Empty(Menu(dead));
    }

    [Fact]
    public void ADeadRoverDropsItsMetalOnce()
    {
        TestGame.Start();
        // The killed Unobtanium rover drops a single Steel item of 50 at its temperature of 350,
        // and it has no Butcherable. The Gold rover, destroyed without being killed, still drops
        // 50 Gold.
        GameObject rover = TestGame.Rover(), removed = TestGame.Rover(20f);
        rover.GetComponent<PrimaryElement>().ElementID = SimHashes.Unobtanium;
        rover.GetComponent<PrimaryElement>().Temperature = 350f;
        removed.GetComponent<PrimaryElement>().ElementID = SimHashes.Gold;
        Assert.Null(rover.GetComponent<Butcherable>());
        GameHost.Kill(rover);
        Util.KDestroyGameObject(rover);
        GameObject steel = GameHost.Find("Steel").Single();
        Assert.Equal(50f, steel.GetComponent<PrimaryElement>().Mass);
        Assert.Equal(350f, steel.GetComponent<PrimaryElement>().Temperature);
        Util.KDestroyGameObject(removed);
        Assert.Equal(50f, GameHost.Find("Gold").Single().GetComponent<PrimaryElement>().Mass);
    }

    [Fact]
    public void SpawnedRoverHasTheModParts()
    {
        TestGame.Start();
        GameObject rover = TestGame.Rover();
        // GetComponent<T> is invoked through reflection for each type so that one loop checks them
        // all on a spawned rover.
        foreach (System.Type t in new[] { typeof(InfiniteBatteryComponent), typeof(RoverRechargeGuard), typeof(RoverDiagnostics),
            typeof(RoverDeathDropComponent), typeof(RepackableComponent), typeof(RoverRowLink), typeof(UserNameable), typeof(Effects),
            typeof(AttributeLevels), typeof(RoverTraitsComponent) })
            Assert.NotNull(typeof(GameObject).GetMethod("GetComponent").MakeGenericMethod(t).Invoke(rover, null));
        Klei.AI.Attributes attributes = rover.GetAttributes();
        // Art and SpaceNavigation are expected at 100, and Machinery must at least exist.
        Assert.Equal(100f, attributes.GetValue("Art"));
        Assert.Equal(100f, attributes.GetValue("SpaceNavigation"));
        Assert.NotNull(attributes.Get("Machinery"));
    }
}
