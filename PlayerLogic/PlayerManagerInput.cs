namespace PlayerLogic
{
    /// <summary>
    /// All the inputs needed by the player manager.
    /// This class will pass the needed inputs to each player.
    /// </summary>
    public class PlayerManagerInput
    {
        public float deltaTime;
        public PlayerLogicInput[] playerInput;

        public void Reset(int numPlayers)
        {
            deltaTime = 0f;
            // PlayerLogicInput is a struct, so its fields are set on the array elements directly;
            // the player input is left null and must be set before Player.Update reads it.
            playerInput = new PlayerLogicInput[numPlayers];
            for (int i = 0; i < numPlayers; ++i)
            {
                playerInput[i].mustRespot = false;
                playerInput[i].playerInput = null;
            }
        }
    }
}
