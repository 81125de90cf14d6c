/*
 * Checks the order of calls GameStateMachine makes when it switches states, using a fake state
 * that logs Activate and Deactivate into a list shared with another instance. Building the machine
 * with a as the initial state activates it, so a.Activate is logged first. ChangeState(b) must
 * then deactivate a before activating b, and must report b as active at its position in the array.
 * ChangeState(null) must deactivate b and leave no state active, with index -1.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shared.GameStateMachine;
using Xunit;

namespace MiniRace.Tests
{
    public class GameStateMachineTests
    {
        /// <summary>
        /// Both instances append to one list, so its order is the order of calls across the two
        /// states.
        /// </summary>
        class RecordingState : IGameState
        {
            readonly string name;
            readonly List<string> calls;
            public RecordingState(string name, List<string> calls) { this.name = name; this.calls = calls; }
            public bool Active { get; private set; }
            public bool StateFinished { get { return false; } }
            public bool ContentReady { get { return true; } }
            public void LoadContent() { }
            public void UnloadContent() { }
            public void Activate(ILoadingProgressMgr mgr) { Active = true; calls.Add(name + ".Activate"); }
            public void Deactivate(ILoadingProgressMgr mgr) { Active = false; calls.Add(name + ".Deactivate"); }
            public void Update(GameTime gameTime) { }
            public void Render(float timeElapsedInSecs) { }
        }

        [Fact]
        public void ChangeStateDeactivatesTheOutgoingStateBeforeActivatingTheNewOne()
        {
            var calls = new List<string>();
            var a = new RecordingState("a", calls);
            var b = new RecordingState("b", calls);
            var machine = new GameStateMachine(new IGameState[] { a, b }, a);

            machine.ChangeState(b, null);

            // The first entry comes from the constructor, the other two from ChangeState.
            Assert.Equal(new[] { "a.Activate", "a.Deactivate", "b.Activate" }, calls);
            Assert.Same(b, machine.ActiveState);
            // b's position in the array passed to the constructor.
            Assert.Equal(1, machine.ActiveStateIndex);

            machine.ChangeState(null, null);

            Assert.False(b.Active);
            Assert.Null(machine.ActiveState);
            // With no active state, the index is -1.
            Assert.Equal(-1, machine.ActiveStateIndex);
        }
    }
}
