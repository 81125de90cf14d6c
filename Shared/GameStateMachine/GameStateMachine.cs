/*
 * Keeps an ordered list of game states plus one active state. Update and Render go only to the
 * active state, while LoadContent and UnloadContent go to every listed state in insertion order.
 * Switching happens through ChangeState, which deactivates the old state before activating the new
 * one and hands both the same optional loading-progress manager. The active state need not be in
 * the list, in which case ActiveStateIndex reads -1.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Shared.GameStateMachine
{
    public class GameStateMachine
    {
        /// <summary>
        /// Null until ChangeState is called, so the parameterless constructor leaves no active
        /// state.
        /// </summary>
        protected IGameState activeState;

        public IGameState ActiveState { get { return activeState; } }
        public int ActiveStateIndex { get { return states.IndexOf(activeState); } } //returns -1 if not found
        public int NumberOfStates { get { return states.Count; } }

        private List<IGameState> states = new List<IGameState>();

        public GameStateMachine()
        {
        }

        public GameStateMachine(IEnumerable<IGameState> states, IGameState initState)
        {
            foreach( IGameState state in states )
            {
                this.states.Add(state);
            }

            // A null initState leaves no active state, because ChangeState skips Activate for
            // null.
            this.ChangeState(initState, null);
        }

        public GameStateMachine(IEnumerable<IGameState> states, IGameState initState,
            ILoadingProgressMgr loadingProgressMgr)
        {
            foreach (IGameState state in states)
            {
                this.states.Add(state);
            }

            this.ChangeState(initState, loadingProgressMgr);
        }

        public virtual void Update(GameTime gameTime)
        {
            // activeState is used without a null check, so calling Update or Render before any
            // state is active throws NullReferenceException.
            this.activeState.Update(gameTime);
        }

        public virtual void Render(float elapsedTimeInSecs)
        {
            activeState.Render(elapsedTimeInSecs);
        }

        public virtual void LoadContent()
        {
            foreach (IGameState state in this.states)
            {
                state.LoadContent();
            }
        }

        public virtual void UnloadContent()
        {
            foreach (IGameState state in this.states)
            {
                state.UnloadContent();
            }
        }

        /// <summary>
        /// Passing the current state again deactivates and then reactivates it, while passing null
        /// only deactivates the current one.
        /// </summary>
        public virtual void ChangeState(IGameState newActiveState,
            ILoadingProgressMgr loadingProgressMgr)
        {
            if (this.activeState != null)
            {
                this.activeState.Deactivate(loadingProgressMgr);
            }

            this.activeState = newActiveState;

            if(this.activeState != null)
            {
                this.activeState.Activate(loadingProgressMgr);
            }
        }

        /// <summary>
        /// Duplicates are accepted, and GetStateIndex then reports the first position.
        /// </summary>
        public void AddState(IGameState state)
        {
            this.states.Add(state);
        }

        public IGameState GetState(int index)
        {
            return this.states[index];
        }

        public int GetStateIndex(IGameState state)
        {
            return this.states.IndexOf(state); //returns -1 if not found
        }

        public bool Contains(IGameState state)
        {
            return this.states.Contains(state);
        }

    }

    public interface IGameState
    {
        bool Active { get; }
        bool StateFinished{ get; }
        bool ContentReady { get; }
        void LoadContent();
        void UnloadContent();
        /// <summary>
        /// The manager may be null, as the two-argument constructor passes null.
        /// </summary>
        void Activate(ILoadingProgressMgr loadingProgressMgr);
        void Deactivate(ILoadingProgressMgr loadingProgressMgr);
        void Update(GameTime gameTime);
        void Render(float timeElapsedInSecs);
    }

    public interface ILoadingProgressMgr
    {
        string CurrentLoadingProcess { get; set; }
        float FinishPercentage { get; set; }
    }
}
