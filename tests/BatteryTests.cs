/*
 * Checks the rover's chemical battery in three ways: the InfiniteBattery option, the recharge
 * guard that ends a busy rover's chore, and diagnostic logging that a flag file turns on. Each
 * test calls TestGame.Start, sometimes with config JSON, then spawns rovers and advances time with
 * GameHost.Run. It then asserts on the battery value, the ChoreDriver's current chore, or the log
 * lines written since a recorded mark.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Klei.AI;
using UnityEngine;
using Xunit;

public class BatteryTests
{
    /// <summary>
    /// Minimal approach target for the CanMoveTo precondition; the diagnostics test points it at
    /// cell 15,9, which the rover is expected to fail to reach.
    /// </summary>
    class Spot : IApproachable
    {
        public int cell;
        public int GetCell() { return cell; }
    }

    static AmountInstance Battery(GameObject rover) { return Db.Get().Amounts.InternalChemicalBattery.Lookup(rover); }

    [Fact]
    public void InfiniteBatteryKeepsTheRoverFull()
    {
        TestGame.Start("{ \"InfiniteBattery\": true }");
        GameObject rover = TestGame.Rover();
        GameHost.Run(60f);
        Assert.Equal(Battery(rover).GetMax(), Battery(rover).value);
        // A fresh Start without JSON goes back to the defaults, so the same 60 seconds must now
        // drain the battery below its maximum, which ties the full battery above to the option.
        TestGame.Start();
        rover = TestGame.Rover();
        GameHost.Run(60f);
        Assert.True(Battery(rover).value < Battery(rover).GetMax());
    }

    /// <summary>A rover busy on a chore while a Recharge chore passed its last search; true when the guard stopped the chore.</summary>
    static bool GuardStops(float charge, PriorityScreen.PriorityClass busyClass = PriorityScreen.PriorityClass.basic,
        bool busyRecharging = false, bool rechargeOffered = true)
    {
        GameObject rover = TestGame.Rover();
        // charge is a fraction of the maximum, so 0.10 leaves a tenth of a full battery and 0.30
        // leaves three tenths.
        Battery(rover).value = Battery(rover).GetMax() * charge;
        Chore dig = new Chore(Db.Get().ChoreTypes.Dig, null, busyClass);
        Chore recharge = new Chore(Db.Get().ChoreTypes.Recharge, null, PriorityScreen.PriorityClass.personalNeeds);
        // FindNextChore records the offered list as the rover's last search; with rechargeOffered
        // false, Recharge is left out, and the guard is then expected to leave the chore alone.
        rover.GetComponent<ChoreConsumer>().FindNextChore(rechargeOffered ? new List<Chore> { dig, recharge } : new List<Chore> { dig });
        ChoreDriver driver = rover.GetComponent<ChoreDriver>();
        // With busyRecharging true the rover is already on the Recharge chore itself, another case
        // in which the guard is expected not to act.
        driver.SetChore(busyRecharging ? recharge : dig);
        GameHost.Run(1f);
        // A null current chore after one simulated second means the guard ended the chore.
        return driver.GetCurrentChore() == null;
    }

    [Fact]
    public void LowRoverDropsItsChoreForRecharge()
    {
        TestGame.Start();
        Assert.True(GuardStops(0.10f));
    }

    [Fact]
    public void GuardLeavesTheChoreOtherwise()
    {
        TestGame.Start();
        Assert.False(GuardStops(0.30f));
        // A busy chore already in the personalNeeds class is expected to stay, as are a rover
        // already recharging, a search without Recharge, and an infinite battery at 10%.
        Assert.False(GuardStops(0.10f, PriorityScreen.PriorityClass.personalNeeds));
        Assert.False(GuardStops(0.10f, busyRecharging: true));
        Assert.False(GuardStops(0.10f, rechargeOffered: false));
        TestGame.Start("{ \"InfiniteBattery\": true }");
        Assert.False(GuardStops(0.10f));
    }

    [Fact]
    public void DiagnosticsLogOnlyWithTheFlagFile()
    {
        TestGame.Start();
        // The empty flag file in the mod directory turns diagnostics on; after the later fresh
        // Start, no [diag] line is expected.
        File.WriteAllText(Path.Combine(TestGame.ModDir, "srdebug.flag"), "");
        GameObject rover = TestGame.Rover(), dupe = TestGame.Dupe();
        Chore dig = new Chore(Db.Get().ChoreTypes.Dig);
        dig.AddPrecondition(ChorePreconditions.instance.CanMoveTo, new Spot { cell = Grid.XYToCell(15, 9) });
        rover.GetComponent<ChoreConsumer>().FindNextChore(new List<Chore> { dig });
        // mark is the log length before the run, so LogSince returns only the lines written during
        // it.
        int mark = GameHost.log.Count;
        GameHost.Run(4f);
        List<string> lines = TestGame.LogSince(mark);
        // The rover is expected at 10,5 on world 0 with no chore and one CanMoveTo failure; the
        // REACH line counts the one Dig that the rover can't reach but a Duplicant can.
        Assert.Contains(lines, l => l.StartsWith("[INFO] [SuperRover][diag] " + rover.GetProperName() + " #" + rover.GetInstanceID()
            + " at 10,5 world=0 nav=Floor grid=MinionNavGrid chore=- ") && l.Contains("failedBy=CanMoveTo=1"));
        Assert.Contains(lines, l => l.Contains("[SuperRover][diag] REACH " + rover.GetInstanceID()
            + " world=0 rover-unreachable=1 of which a Duplicant can reach=1 types: Dig=1"));
        Assert.Contains(lines, l => l.Contains("[SuperRover][diag] DUPE " + dupe.GetProperName() + " at 12,5 world=0"));
        TestGame.Start();
        TestGame.Rover();
        mark = GameHost.log.Count;
        GameHost.Run(8f);
        Assert.DoesNotContain(TestGame.LogSince(mark), l => l.Contains("[diag]"));
    }
}
