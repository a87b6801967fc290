/*
 * The four controllers' states of this frame and the last one, read once a frame by the screen
 * manager, and whether each pad was ever connected (so unplugging it can pause the game).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYLATO
{
    public class InputState
    {
        public const int MaxInputs = 4;

        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];
        public readonly bool[] GamePadWasConnected = new bool[MaxInputs];

        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentGamePadStates[i] = ControllerStandIn.GetState((PlayerIndex)i);
                if (CurrentGamePadStates[i].IsConnected)
                    GamePadWasConnected[i] = true;
            }
        }

        /// <summary>True when the button went down on this frame.</summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
        {
            int i = (int)playerIndex;
            return CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button);
        }
    }
}
