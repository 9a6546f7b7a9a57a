/*
 * Tests for how the hive spawns a mission enemy and how a character's state machine orders its
 * states. Change sets the states to run, Done moves to the next, and Interrupt runs its states
 * before resuming the current one. Probe logs each Specify and OnEnter call with the state's hash
 * code so that their order can be checked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheHiveSpawnsTheMissionsEnemyInItsFirstState()
    {
        World.Level();
        var scene = World.Start(new Hive.EnemyInfo { enemy = "Chicken", spawn = Program.ChickenSpawn });

        var chicken = scene.Hive.characters.OfType<Chicken>().Single();
        Assert.Equal(Program.ChickenSpawn.transform.position, chicken.transform.position);
        Assert.Equal("Sleeping", World.State(chicken));
        // The spawned enemy's target is the scene's player.
        Assert.Same(scene.Hive.player, Hive.GetTarget(chicken));
    }

    /// <summary>
    /// Probe is a character that records the order in which its states are specified and entered.
    /// </summary>
    private class Probe : Character
    {
        public readonly List<string> log = new List<string>();

        public Probe(GameObject gameObject) : base(gameObject, gameObject.AddComponent<LODObject>())
        {
            Init(new Hive.EnemyInfo { enemy = "Player" });
        }

        protected override CharState Specify(CharState state)
        {
            // The hash code identifies the state instance, so each "enter" entry can be matched to
            // its "specify" entry.
            log.Add("specify " + state.GetHashCode());
            return base.Specify(state);
        }

        protected override void OnEnter(CharState state)
        {
            log.Add("enter " + state.GetHashCode());
            base.OnEnter(state);
        }
    }

    private static Probe StartProbe()
    {
        World.Level();
        World.Start();
        return new Probe(new GameObject("Probe"));
    }

    [Fact]
    public void EachStateIsSpecifiedFirstAndDoneWithNoPlanLeftEntersAStaying()
    {
        var probe = StartProbe();
        var first = probe.state;
        var a = new Character.FullState();
        var b = new Character.FullState();

        // a runs first and b waits in the plan. The two Done calls finish a and then b, and with
        // the plan empty the character falls back to a Staying state.
        probe.states.Change(a, b);
        probe.states.Done();
        probe.states.Done();

        Assert.IsType<Character.Staying>(probe.state);
        Assert.Equal(new[] { b, a, first }, probe.states.xhistory);
        // The log entry just before each "enter" must be "specify" for the same state.
        Assert.All(probe.log.Where(l => l.StartsWith("enter")), l => Assert.Equal("specify" + l.Substring(5), probe.log[probe.log.IndexOf(l) - 1]));
        Assert.Equal(4, probe.log.Count(l => l.StartsWith("enter")));
    }

    [Fact]
    public void InterruptRunsItsStatesAndThenResumesTheInterruptedOne()
    {
        var probe = StartProbe();
        var a = new Character.FullState();
        var b = new Character.FullState();
        var stun = new Character.FullState();
        probe.states.Change(a, b);

        // stun is placed ahead of a and b, and a is flagged as interrupted.
        probe.states.Interrupt(stun);

        Assert.Equal(new[] { stun, a, b }, probe.states.xplan);
        probe.states.Done();
        Assert.Same(a, probe.state);
        Assert.True(a.interrupted);
        // History is newest first, so after Done its head is stun.
        Assert.Equal(new[] { stun }, probe.states.xhistory.Take(1));
    }
}
