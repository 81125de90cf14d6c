using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;
using Shared.Physics;

namespace PlayerLogic
{
    /// <summary>
    /// Helper class to pass input information about wheels sliding, wheels pos... to the skid mark manager to create skid marks
    /// </summary>
    public class SkidMarksPlayerInput
    {
        /// <summary>
        /// Idle state: no sliding and all wheels marked valid, meaning on the ground.
        /// </summary>
        public void Reset()
        {
            this.orientation = Matrix.Identity;
            for (int i = 0; i < 4; i++)
            {
                this.wheelsPos[i] = Vector3.Zero;
                this.wheelsSliding[i] = false;
                this.wheelsValid[i] = true;
            }
        }

        /// <summary>
        /// car orientation
        /// </summary>
        public Matrix orientation = Matrix.Identity;

        /// <summary>
        /// wheels position
        /// </summary>
        public Vector3[] wheelsPos = new Vector3[4];

        /// <summary>
        /// Wheels sliding
        /// </summary>
        public bool[] wheelsSliding = new bool[4];

        /// <summary>
        /// Wheels valid
        /// </summary>
        public bool[] wheelsValid = new bool[4];
    }


    /// <summary>
    /// Helper class to pass input information about wheels sliding, wheels pos... to the skid mark manager to create skid marks
    /// </summary>
    public class SkidMarksManagerInput
    {
        /// <summary>
        /// Constructor of skid mark input object
        /// </summary>
        /// <param name="numPlayers">number of players to create skid mark input for</param>
        public SkidMarksManagerInput(int numPlayers)
        {
            // One input per player, indexed like the players; numPlayers must not be negative.
            this.playersInput = new SkidMarksPlayerInput[numPlayers];
            for (int i = 0; i < numPlayers; i++)
                this.playersInput[i] = new SkidMarksPlayerInput();
        }

        /// <summary>
        /// Overwrite all content data with idle state
        /// </summary>
        public void Reset()
        {
            this.deltaTime = 0.0f;
            for (int i = 0; i < this.playersInput.Length; i++)
                playersInput[i].Reset();
        }

        /// <summary>
        /// Delta time since last frame
        /// </summary>
        public float deltaTime;

        /// <summary>
        /// List with player input for skid marks
        /// </summary>
        public SkidMarksPlayerInput[] playersInput;
    }
}
