/*
 * Checks how rovers appear in the game's Jobs table and errand screens. Rovers get distinct names
 * from RoverRowLink.NAMES. Each rover has a RoverAssignablesProxy row after the Duplicant rows,
 * ordered by world. Priority changes and tooltips go through the row widgets, and the errands side
 * screens accept rovers. Screen<T> builds a table screen on a new GameObject and refreshes its
 * rows, and Proxy reads the rover proxy behind a row.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using SuperRover;
using UnityEngine;
using Xunit;

public class JobsScreenTests
{
    static T Screen<T>() where T : TableScreen, new()
    {
        GameObject go = new GameObject(typeof(T).Name);
        T screen = go.AddComponent<T>();
        go.SetActive(true);
        screen.RefreshRows();
        return screen;
    }

    /// <summary>
    /// Returns null for rows that are not rover proxies, such as a Duplicant's row.
    /// </summary>
    static RoverAssignablesProxy Proxy(TableRow row) { return row.GetIdentity() as RoverAssignablesProxy; }

    [Fact]
    public void RoversGetDifferentNamesAndAChosenNameStays()
    {
        TestGame.Start();
        string[] names = { TestGame.Rover().GetProperName(), TestGame.Rover().GetProperName(), TestGame.Rover().GetProperName() };
        Assert.Equal(3, names.Distinct().Count());
        Assert.All(names, n => Assert.Contains(n, RoverRowLink.NAMES));
        // A chosen saved name such as "Buddy" is kept, while a saved "Rover 3" is expected to be
        // replaced by a name from NAMES.
        foreach (string saved in new[] { "Buddy", "Rover 3" })
        {
            GameObject rover = GameUtil.KInstantiate(Assets.GetPrefab("ScoutRover"), new Vector3(4f, 5f, 0f), Grid.SceneLayer.Creatures);
            rover.GetComponent<UserNameable>().savedName = saved;
            rover.SetActive(true);
            string name = rover.GetProperName();
            Assert.True(saved == "Buddy" ? name == "Buddy" : RoverRowLink.NAMES.Contains(name), name);
        }
    }

    [Fact]
    public void WhenAllNamesAreTakenRoversGetSecondNamesThenNumbers()
    {
        TestGame.Start();
        List<string> names = new List<string>();
        // Spawning 2 × NAMES.Length + 1 rovers: the first NAMES.Length use each name once, the
        // next NAMES.Length end in " II", and the last falls back to "Rover 1". With eight names,
        // for example, that is 17 rovers.
        for (int i = 0; i < 2 * RoverRowLink.NAMES.Length + 1; i++) names.Add(TestGame.Rover().GetProperName());
        Assert.Equal(RoverRowLink.NAMES.OrderBy(n => n), names.Take(RoverRowLink.NAMES.Length).OrderBy(n => n));
        Assert.All(names.Skip(RoverRowLink.NAMES.Length).Take(RoverRowLink.NAMES.Length), n => Assert.EndsWith(" II", n));
        Assert.Equal("Rover 1", names.Last());
    }

    [Fact]
    public void JobsScreenListsRoversSortedByWorld()
    {
        TestGame.Start();
        // After a second world is created, the rover spawned at x 150 is expected last: the
        // Duplicant's row comes first, then the rover near the start, then the far one.
        ClusterManager.Instance.CreateWorld(128, 255);
        GameObject far = TestGame.Rover(150f), dupe = TestGame.Dupe(), near = TestGame.Rover();
        JobsTableScreen screen = Screen<JobsTableScreen>();
        Assert.Equal(3, screen.rows.Count);
        Assert.Same(dupe.GetComponent<MinionIdentity>().assignableProxy, screen.rows[0].GetIdentity());
        Assert.Same(near.GetComponent<RoverRowLink>(), Proxy(screen.rows[1]).rover);
        Assert.Same(far.GetComponent<RoverRowLink>(), Proxy(screen.rows[2]).rover);
        // A plain TableScreen shows only the Duplicant's row, so rover rows are expected on the
        // Jobs screen alone.
        Assert.Single(Screen<TableScreen>().rows);
        Util.KDestroyGameObject(far);
        // Destroying a rover removes its proxy from RoverAssignablesProxy.All right away, before
        // any refresh, and the next refresh leaves two rows.
        Assert.DoesNotContain(RoverAssignablesProxy.All, p => p.rover == null || p.rover.gameObject == far);
        screen.RefreshRows();
        Assert.Equal(2, screen.rows.Count);
    }

    [Fact]
    public void OtherRobotsKeepTheirRow()
    {
        TestGame.Start();
        TestGame.Rover();
        // A robot that isn't a rover keeps the game's own RobotAssignablesProxy row next to the
        // rover's row.
        GameObject sweepy = EntityTemplates.CreateEntity("SweepBot", "Sweepy");
        sweepy.AddComponent<RobotAi>();
        sweepy.SetActive(true);
        List<TableRow> rows = Screen<JobsTableScreen>().rows;
        Assert.Equal(2, rows.Count);
        Assert.Contains(rows, r => r.GetIdentity() is RobotAssignablesProxy p && p.GetTargetGameObject() == sweepy);
    }

    [Fact]
    public void RoverRowPrioritiesTooltipPortraitAndSelection()
    {
        TestGame.Start("{ \"AllowCooking\": false }");
        GameObject rover = TestGame.Rover();
        JobsTableScreen screen = Screen<JobsTableScreen>();
        TableRow row = screen.rows.Single();
        GameObject dig = row.widgets[screen.columns["Dig"]], cook = row.widgets[screen.columns["Cook"]];
        // Changing the Dig widget with argument 2 is expected to leave personal priority 5 on the
        // rover, which the tooltip then shows as Very High (50).
        screen.ChangePersonalPriority(dig, 2);
        Assert.Equal(5, rover.GetComponent<ChoreConsumer>().GetPersonalPriority(Db.Get().ChoreGroups.Dig));
        // HoverPersonalPriority is called through Traverse reflection, and each call fills that
        // widget's ToolTip lines.
        Traverse hover = Traverse.Create(screen).Method("HoverPersonalPriority", new[] { typeof(object) });
        hover.GetValue(dig);
        string name = rover.GetProperName();
        List<string> lines = dig.GetComponent<ToolTip>().lines;
        Assert.Equal(name + "'s Digging priority: Very High (50)", lines[0]);
        Assert.StartsWith("\n" + name + "'s Excavation skill: <color=", lines[1]);
        hover.GetValue(cook);
        // With AllowCooking false, the Cook column's tooltip blames the Scout Rover trait.
        Assert.Equal(name + " possesses the Scout Rover trait and cannot do Cooking errands", cook.GetComponent<ToolTip>().lines[0]);
        // The row portrait plays the "ui" anim at a quarter scale.
        Assert.Equal((HashedString)"ui", row.portrait.currentAnim);
        Assert.Equal(0.25f, row.portrait.animScale);
        row.SelectMinion();
        Assert.Same(rover.GetComponent<KSelectable>(), SelectTool.Instance.selected);
        SelectTool.Instance.selected = null;
        row.SelectAndFocusMinion();
        Assert.Same(rover.GetComponent<KSelectable>(), SelectTool.Instance.selected);
        // SelectAndFocusMinion also moves the camera focus to the rover's x of 18.
        Assert.Equal(18f, SelectTool.Instance.focus.x);
    }

    [Fact]
    public void ErrandsScreensAcceptLivingRovers()
    {
        TestGame.Start();
        GameObject rover = TestGame.Rover(), dead = TestGame.Rover(), dupe = TestGame.Dupe();
        // A dead rover must be refused by both the errands tab and MinionTodoSideScreen, while
        // living rovers and Duplicants are accepted.
        GameHost.Kill(dead);
        GameObject details = new GameObject("DetailsScreen");
        DetailsScreen screen = details.AddComponent<DetailsScreen>();
        details.SetActive(true);
        DetailsScreen.SidescreenTab errands = screen.GetTabOfType(DetailsScreen.SidescreenTabTypes.Errands);
        Assert.True(errands.ValidateTargetCallback(rover, errands));
        Assert.True(errands.ValidateTargetCallback(dupe, errands));
        Assert.False(errands.ValidateTargetCallback(dead, errands));
        MinionTodoSideScreen todo = new GameObject("Todo").AddComponent<MinionTodoSideScreen>();
        Assert.True(todo.IsValidForTarget(rover));
        Assert.False(todo.IsValidForTarget(dead));
        todo.target = rover;
        todo.PopulateElements();
        Assert.Equal("-", todo.entries[0]);
        todo.target = dupe;
        todo.PopulateElements();
        Assert.Equal("Default Schedule", todo.entries[0]);
    }
}
