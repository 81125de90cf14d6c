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
            // PlayerLogicInput is assigned field by field on array elements, so it is a struct;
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
