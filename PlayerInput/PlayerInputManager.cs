/*
 * Owns one PlayerInput per player in the race setup and hands each the shared InputManager and
 * AIManager. It marks each player as human or AI from the setup's player info and records the
 * human player indexes. Update passes each player its own flag, matched by array position. After
 * Release, Update and GetPlayerInput must not be called, because the player array is null.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Shared.Input;

using MiniRaceSetupInfo;

using AI;

namespace PlayerInput
{
    public class PlayerInputManager
    {
        private InputManager inputManager = null;

        private AIManager aiManager;

        /// <summary>
        /// One entry per player, indexed by player number as given in the race setup.
        /// </summary>
        private PlayerInput[] playerInputs = null;

        /// <summary>
        /// Filled once in the constructor in ascending player order.
        /// </summary>
        private List<int> humanPlayerIndexes = null;
        
        public InputManager InputManager
        {
            get { return inputManager; }
        }

        public AIManager AIManager
        {
            get { return aiManager; }
        }
        
        /// <summary>
        /// Returns the number of human players.
        /// </summary>
        public int NumHumanPlayers
        {
            get { return humanPlayerIndexes.Count; }
        }

        public List<int> HumanPlayerIndexes
        {
            get { return humanPlayerIndexes; }
        }

        /// <summary>
        /// A flag which forces Player 0 to be AI controlled.
        /// </summary>
        private bool forcePlayer0AIControl = false;
        /// <summary>
        /// The setter needs the constructor to have run with at least one player. It changes only
        /// player 0's input source; HumanPlayerIndexes is not updated.
        /// </summary>
        public bool ForcePlayer0AIControl
        {
            get { return forcePlayer0AIControl; }
            set
            {
                forcePlayer0AIControl = value;

                if ( forcePlayer0AIControl == true )
                    playerInputs[0].PlayerType = PlayerInputType.AI;
                else
                    playerInputs[0].PlayerType = PlayerInputType.Human;
            }
        }

        #region Public methods
        
        /// <summary>
        /// Player i's type and input device come from PlayerInfos[i], so PlayerInfos must have at
        /// least NumberOfPlayers entries.
        /// </summary>
        public PlayerInputManager(RaceSetupInfo raceSetupInfo, AIManager aiManager)
        {
            this.aiManager = aiManager;

            inputManager = raceSetupInfo.InputManager;

            humanPlayerIndexes = new List<int>();

            playerInputs = new PlayerInput[raceSetupInfo.NumberOfPlayers];

            for ( int index = 0; index < playerInputs.Length; ++index )
            {
                 bool isHumanPlayer = raceSetupInfo.PlayerInfos[index].IsHumanPlayer;
                 PlayerInputType playerType = ( isHumanPlayer == true ) ? PlayerInputType.Human : PlayerInputType.AI;
                 InputType inputType = raceSetupInfo.PlayerInfos[index].InputType;

                 playerInputs[index] = new PlayerInput(this, playerType, inputType, index);

                 if ( isHumanPlayer == true )
                 {
                     humanPlayerIndexes.Add(index);
                 }
            }
        }

        public void Release()
        {
            foreach (PlayerInput playerInput in playerInputs)
            {
                playerInput.Release();
            }

            playerInputs = null;

            inputManager = null;
        }

        /// <summary>
        /// updateInputs[i] is the flag for player i and must have at least as many entries as there
        /// are players.
        /// </summary>
        public void Update(float elapsedInSecs, bool[] updateInputs)
        {
            int index = 0;
            foreach (PlayerInput playerInput in playerInputs)
            {
                playerInput.Update(elapsedInSecs, updateInputs[index]);
                ++index;
            }
        }

        /// <summary>
        /// No bounds check, so an index outside 0 to NumberOfPlayers - 1 throws.
        /// </summary>
        public PlayerInput GetPlayerInput(int playerIndex)
        {
            return playerInputs[playerIndex];
        }

        #endregion
    }
}
