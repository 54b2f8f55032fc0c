/*
 * Checks that a rover moves like a Duplicant, with the Duplicant navigation grid, teleporters and
 * transition layers, and that a Duplicant's navigator is left unchanged. It also covers how
 * missing animations and stalled or tube transitions are handled. QueueCompleteProbe counts one
 * game event on its object, and the tests compare counts, anim names and layers after short
 * GameHost.Run steps.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using SuperRover;
using UnityEngine;
using Xunit;

public class NavigationTests
{
    public class QueueCompleteProbe : KMonoBehaviour
    {
        public int count;
        /// <summary>
        /// Counts each firing of the subscribed event; the missing-anim test expects one count once
        /// the hover replacement finishes and another when Queue is called.
        /// </summary>
        protected override void OnSpawn() { Subscribe(-1061186183, data => count++); }
    }

    [Fact]
    public void RoverNavigatesLikeADuplicant()
    {
        TestGame.Start();
        Navigator nav = TestGame.Rover().GetComponent<Navigator>();
        GameHost.Run(0.1f);
        Assert.True(nav.HasTag(GameTags.Robot));
        Assert.Equal("MinionNavGrid", nav.NavGrid.id);
        Assert.Equal("MinionNavGrid", nav.NavGridName);
        Assert.Contains(NavType.Teleport, nav.ValidNavTypes);
        Assert.Contains(nav.transitionDriver.overrideLayers, l => l is NavTeleportTransitionLayer);
        Traverse abilities = Traverse.Create(Assert.IsType<MinionPathFinderAbilities>(nav.abilities));
        // The rover's path abilities are expected to use the ScoutRover tag as the proxy ID and
        // the Robot tag as the default access key, with the fuel and swim flags both off.
        Assert.Equal(GridRestrictionSerializer.Instance.GetTagId("ScoutRover"), abilities.Field("proxyID").GetValue<int>());
        Assert.Equal(GridRestrictionSerializer.Instance.GetTagId(GameTags.Robot), abilities.Field("accessControlDefaultKey").GetValue<int>());
        Assert.False(abilities.Field("out_of_fuel").GetValue<bool>());
        Assert.False(abilities.Field("hasSwimSkill").GetValue<bool>());
        GameObject teleporter = new GameObject("Teleporter");
        Assert.True(teleporter.AddComponent<NavTeleporter>().IsEntitled(nav));
    }

    [Fact]
    public void DuplicantNavigatorIsLeftAsItWas()
    {
        TestGame.Start();
        GameObject dupe = TestGame.Dupe();
        Navigator nav = dupe.GetComponent<Navigator>();
        GameHost.Run(0.1f);
        Assert.False(nav.HasTag(GameTags.Robot));
        Assert.Null(nav.GetComponent<RoverTransitionRecovery>());
        // A Duplicant is expected to keep four nav types, three override layers and its own
        // default access key, and to play real anims such as dig_pre unchanged.
        Assert.Equal(4, nav.ValidNavTypes.Count);
        Assert.Equal(3, nav.transitionDriver.overrideLayers.Count);
        Assert.Equal(GridRestrictionSerializer.Instance.GetTagId("DuplicantMinion"),
            Traverse.Create(nav.abilities).Field("accessControlDefaultKey").GetValue<int>());
        KBatchedAnimController anim = dupe.GetComponent<KBatchedAnimController>();
        anim.Play("dig_pre");
        Assert.Equal((HashedString)"dig_pre", anim.currentAnim);
    }

    [Fact]
    public void MissingAnimsPlayHoverAndCompleteLater()
    {
        TestGame.Start();
        GameObject rover = TestGame.Rover();
        KBatchedAnimController anim = rover.GetComponent<KBatchedAnimController>();
        QueueCompleteProbe probe = rover.AddComponent<QueueCompleteProbe>();
        List<HashedString> completed = new List<HashedString>();
        anim.onAnimComplete += completed.Add;
        // walk_loop exists and plays as asked. dig_pre is missing, so hover plays instead, and
        // dig_pre is reported complete only after a later tick.
        anim.Play("walk_loop", KAnim.PlayMode.Loop);
        Assert.Equal((HashedString)"walk_loop", anim.currentAnim);
        anim.Play("dig_pre");
        Assert.Equal((HashedString)"hover", anim.currentAnim);
        Assert.Empty(completed);
        GameHost.Run(0.2f);
        Assert.Contains((HashedString)"dig_pre", completed);
        Assert.Equal(1, probe.count);
        anim.Queue("dig_loop");
        Assert.Equal(2, probe.count);
    }

    [Fact]
    public void StalledTeleportCompletesAfterThirtyTicks()
    {
        TestGame.Start();
        Navigator nav = TestGame.Rover().GetComponent<Navigator>();
        // The teleport is expected to still be running after 0.25 s and to be complete by 0.75 s,
        // leaving the rover in the Teleport nav type.
        nav.BeginTransition(new Navigator.ActiveTransition { start = NavType.Floor, end = NavType.Teleport, x = 20, y = 5 });
        GameHost.Run(0.25f);
        Assert.False(nav.transitionDriver.isComplete);
        GameHost.Run(0.5f);
        Assert.True(nav.transitionDriver.isComplete);
        Assert.Equal(NavType.Teleport, nav.CurrentNavType);
    }

    [Fact]
    public void TubeTransitionDropsOnlyTheOtherLayers()
    {
        TestGame.Start();
        Navigator nav = TestGame.Rover().GetComponent<Navigator>();
        DoorTransitionLayer door = nav.transitionDriver.overrideLayers.OfType<DoorTransitionLayer>().Single();
        // Starting a tube transition opens the door layer first; after 0.2 s only the tube layer
        // remains and the door is closed again.
        nav.BeginTransition(new Navigator.ActiveTransition { start = NavType.Floor, end = NavType.Tube, x = 30, y = 5 });
        Assert.True(door.doorOpen);
        GameHost.Run(0.2f);
        Assert.IsType<TubeTransitionLayer>(nav.transitionDriver.overrideLayers.Single());
        Assert.False(door.doorOpen);
    }
}
