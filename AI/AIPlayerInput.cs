using TrackLogic;
using Microsoft.Xna.Framework;

namespace AI
{
    public class AIPlayerInput
    {
        public Vector3 position;                //position of the insect in the world
        public Matrix orientation;              //orientation of the insect in the track
        public TrackPoint posInTrack;           //position of the insect in the track
        public Vector3 velocity;                //speed vector of the insect
        public float skill;                     //skill parameter of the AI insect - \in [0,1]
        public AIPlayerInput()
        {
            // Sharing Reset keeps new and reused objects identical.
            Reset();
        }

        /// <summary>
        /// Restores neutral defaults so a reused object keeps nothing from its last racer;
        /// posInTrack stays null until assigned.
        /// </summary>
        public void Reset()
        {
            position = Vector3.Zero;
            orientation = Matrix.Identity;
            posInTrack = null;
            velocity = Vector3.Zero;
            skill = 0.0f;
        }
    }
}
