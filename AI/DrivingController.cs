/*
 * Keeps a reference to its AIPlayer; GeneratePlayerOutput leaves the output it is given unchanged.
 */
namespace AI
{
    public class DrivingController
    {
        private AIPlayer player;

        public DrivingController(AIPlayer player)
        {
            this.player = player;
        }

        public void GeneratePlayerOutput(AIPlayerOutput output)
        {

        }
    }
}
