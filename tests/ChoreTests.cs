/*
 * Checks how the mod reads its options and how it decides which errands a rover may take, through
 * chore preconditions, a chore-type denylist and disabled chore groups, while Duplicants keep the
 * game's own checks. Options come from config.json in the mod directory. Config.Cached stays fixed
 * for a game, while Config.Fresh reads the file again. Each chore test builds one chore with one
 * extra precondition, runs a single FindNextChore and reads the consumer's last precondition
 * snapshot.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SuperRover;
using UnityEngine;
using Xunit;

public class ChoreTests
{
    /// <summary>
    /// data is handed to the precondition as its argument, for example the perk name for
    /// HasSkillPerk.
    /// </summary>
    static Chore MakeChore(ChoreType type, Chore.Precondition extra, object data = null)
    {
        Chore chore = new Chore(type);
        chore.AddPrecondition(extra, data);
        return chore;
    }

    static bool Passes(GameObject who, Chore chore)
    {
        ChoreConsumer consumer = who.GetComponent<ChoreConsumer>();
        consumer.FindNextChore(new List<Chore> { chore });
        // Only one chore is offered, so exactly one succeeded context means it passed every
        // precondition, and zero means one of them failed.
        return consumer.GetLastPreconditionSnapshot().succeededContexts.Count == 1;
    }

    [Fact]
    public void OptionsComeFromConfigJsonAndStayCachedUntilTheNextGame()
    {
        TestGame.Start("{ \"MaxRovers\": 3, \"InfiniteBattery\": true }");
        Assert.Equal(3, Config.Cached.MaxRovers);
        Assert.True(Config.Cached.InfiniteBattery);
        // AllowResearch is absent from the JSON, so it reads as true, its default.
        Assert.True(Config.Cached.AllowResearch);
        // Rewriting config.json during a game changes Fresh at once, but Cached only after
        // GameHost.StartGame.
        File.WriteAllText(Path.Combine(TestGame.ModDir, "config.json"), "{ \"MaxRovers\": 5 }");
        Assert.Equal(3, Config.Cached.MaxRovers);
        Assert.Equal(5, Config.Fresh.MaxRovers);
        GameHost.StartGame();
        Assert.Equal(5, Config.Cached.MaxRovers);
    }

    [Fact]
    public void ABrokenOrMissingConfigLeavesTheDefaults()
    {
        // Truncated JSON is expected to leave the defaults, with MaxRovers at 10 and AutoDeployKit
        // false; the later Start with no JSON covers a missing file.
        TestGame.Start("{ \"MaxRovers\": ");
        Assert.Equal(10, Config.Fresh.MaxRovers);
        Assert.False(Config.Cached.AutoDeployKit);
        TestGame.Start();
        Assert.True(Config.Fresh.EnableRoverRecipe);
    }

    [Fact]
    public void KitStringsAreAdded()
    {
        TestGame.Start();
        Assert.Equal("Scout Rover Kit", Strings.Get("STRINGS.ITEMS.INDUSTRIAL_PRODUCTS.SCOUTROVERKIT.NAME"));
        Assert.NotNull(Strings.Get("STRINGS.ITEMS.INDUSTRIAL_PRODUCTS.SCOUTROVERKIT.DESC"));
        Assert.Equal("Industrial Products", Strings.Get("STRINGS.UI.UISIDESCREENS.FABRICATORSIDESCREEN.RECIPE_CATEGORY_INDUSTRIALPRODUCTS"));
    }

    [Fact]
    public void RoverPassesDuplicantChoresButNotDeniedOnes()
    {
        TestGame.Start();
        var p = ChorePreconditions.instance;
        var types = Db.Get().ChoreTypes;
        GameObject rover = TestGame.Rover(), dupe = TestGame.Dupe();
        // The rover is expected to pass HasSkillPerk without holding the perk and to pass IsMinion
        // for Build, but Eat and Relax stay refused because those types are denied to rovers.
        Chore rocket = MakeChore(types.Build, p.HasSkillPerk, "CanBuildRockets");
        Chore build = MakeChore(types.Build, p.IsMinion);
        Chore eat = MakeChore(types.Eat, p.IsMinion);
        Chore relax = MakeChore(types.Relax, p.IsNotARobot);
        Chore research = MakeChore(types.Research, p.IsNotABionic);
        Assert.True(Passes(rover, rocket));
        Assert.True(Passes(rover, build));
        Assert.False(Passes(rover, eat));
        Assert.False(Passes(rover, relax));
        Assert.True(Passes(rover, research));
        // a duplicant keeps the game's own checks: the perk is needed, the rest pass
        Assert.False(Passes(dupe, rocket));
        dupe.GetComponent<MinionResume>().perks.Add("CanBuildRockets");
        Assert.True(Passes(dupe, rocket));
        Assert.True(Passes(dupe, build) && Passes(dupe, eat) && Passes(dupe, relax) && Passes(dupe, research));
        // The last search was the Duplicant's research chore, which passed, so its context holds
        // -1, meaning no precondition failed.
        Chore.Precondition.Context failed = dupe.GetComponent<ChoreConsumer>().GetLastPreconditionSnapshot().succeededContexts[0];
        Assert.Equal(-1, failed.failedPreconditionId);
    }

    [Fact]
    public void ResearchFollowsTheOptionAndDisabledGroupsAreNotPermitted()
    {
        // With AllowResearch false, the rover is refused Research even behind IsMinion, while the
        // Duplicant still passes.
        TestGame.Start("{ \"AllowResearch\": false }");
        var p = ChorePreconditions.instance;
        GameObject rover = TestGame.Rover(), dupe = TestGame.Dupe();
        Chore research = MakeChore(Db.Get().ChoreTypes.Research, p.IsMinion);
        Assert.False(Passes(rover, research));
        Assert.True(Passes(dupe, research));
        Chore dig = MakeChore(Db.Get().ChoreTypes.Dig, p.IsMinion);
        Assert.True(Passes(rover, dig));
        // Personal priority 0 for the Dig group disables it; both consumers then fail, and
        // indexing the chore's preconditions with failedPreconditionId names IsPermitted as the
        // cause.
        rover.GetComponent<ChoreConsumer>().SetPersonalPriority(Db.Get().ChoreGroups.Dig, 0);
        dupe.GetComponent<ChoreConsumer>().SetPersonalPriority(Db.Get().ChoreGroups.Dig, 0);
        Assert.False(Passes(rover, dig));
        Assert.False(Passes(dupe, dig));
        var ctx = rover.GetComponent<ChoreConsumer>().GetLastPreconditionSnapshot().failedContexts[0];
        Assert.Equal("IsPermitted", dig.GetPreconditions()[ctx.failedPreconditionId].condition.id);
    }

    [Fact]
    public void DenylistAndGroupRulesFollowTheOptions()
    {
        TestGame.Start("{ \"AllowCooking\": false, \"AllowOperating\": false }");
        var t = Db.Get().ChoreTypes;
        // Eat, RecoverBreath and Relax are refused without any option; Cook and Fabricate are
        // refused under this test's AllowCooking and AllowOperating set to false.
        Assert.False(ModUtil.RoverMayTakeType(t.Eat));
        Assert.False(ModUtil.RoverMayTakeType(t.RecoverBreath));
        Assert.False(ModUtil.RoverMayTakeType(t.Relax));
        Assert.False(ModUtil.RoverMayTakeType(t.Cook));
        Assert.False(ModUtil.RoverMayTakeType(t.Fabricate));
        Assert.True(ModUtil.RoverMayTakeType(t.Research));
        Assert.True(ModUtil.RoverMayTakeType(t.Dig));
        // A null type is allowed, so callers need not check for one first.
        Assert.True(ModUtil.RoverMayTakeType(null));
    }

    [Fact]
    public void RoverTraitsDisableRecreationAndTheDeniedGroups()
    {
        TestGame.Start("{ \"AllowCooking\": false }");
        var g = Db.Get().ChoreGroups;
        // The rover base trait lists Recreation and then the denied Cook group, while the Robot
        // trait gets only Cook; Assert.Equal compares them in order.
        Assert.Equal(new[] { g.Recreation, g.Cook }, Db.Get().traits.TryGet("ScoutRoverBaseTrait").disabledChoreGroups);
        Assert.Equal(new[] { g.Cook }, Db.Get().traits.TryGet("Robot").disabledChoreGroups);
        ChoreConsumer rover = TestGame.Rover().GetComponent<ChoreConsumer>();
        Assert.True(rover.IsChoreGroupDisabled(g.Recreation));
        Assert.True(rover.IsChoreGroupDisabled(g.Cook));
        // Groups that are not denied, such as Research and Art, stay enabled on the rover.
        Assert.False(rover.IsChoreGroupDisabled(g.Research));
        Assert.False(rover.IsChoreGroupDisabled(g.Art));
    }
}
