// Stand-in for the Xbox 360 controller: when no pad is connected, player one's pad is read from the
// keyboard, so the game can be played on a machine without a controller. A connected pad is always
// used as it is. Keys of player one:
//   arrows = left stick and D-pad (Up = +Y); W/A/S/D = right stick (W = +Y, S = -Y, A = -X, D = +X);
//   Enter = A; Escape = B; Space = Start; Tab = Back; X = X; Y = Y;
//   F = right trigger; G = left trigger (fully pressed).
// Players two to four have no keys: their (disconnected) pad state is returned.
namespace Microsoft.Xna.Framework.Input
{
    public static class ControllerStandIn
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState pad = GamePad.GetState(playerIndex);
            if (pad.IsConnected || playerIndex != PlayerIndex.One)
                return pad;
            return FromKeyboard(Keyboard.GetState());
        }

        // The connected pad state the keys of player one stand for.
        static GamePadState FromKeyboard(KeyboardState keyboard)
        {
            bool up = keyboard.IsKeyDown(Keys.Up);
            bool down = keyboard.IsKeyDown(Keys.Down);
            bool left = keyboard.IsKeyDown(Keys.Left);
            bool right = keyboard.IsKeyDown(Keys.Right);

            Vector2 leftStick = new Vector2(Axis(left, right), Axis(down, up));
            Vector2 rightStick = new Vector2(Axis(keyboard.IsKeyDown(Keys.A), keyboard.IsKeyDown(Keys.D)),
                                             Axis(keyboard.IsKeyDown(Keys.S), keyboard.IsKeyDown(Keys.W)));

            Buttons buttons = 0;
            if (keyboard.IsKeyDown(Keys.Enter)) buttons |= Buttons.A;
            if (keyboard.IsKeyDown(Keys.Escape)) buttons |= Buttons.B;
            if (keyboard.IsKeyDown(Keys.Space)) buttons |= Buttons.Start;
            if (keyboard.IsKeyDown(Keys.Tab)) buttons |= Buttons.Back;
            if (keyboard.IsKeyDown(Keys.X)) buttons |= Buttons.X;
            if (keyboard.IsKeyDown(Keys.Y)) buttons |= Buttons.Y;

            float rightTrigger = keyboard.IsKeyDown(Keys.F) ? 1f : 0f;
            float leftTrigger = keyboard.IsKeyDown(Keys.G) ? 1f : 0f;

            // This constructor marks the state connected.
            return new GamePadState(
                new GamePadThumbSticks(leftStick, rightStick),
                new GamePadTriggers(leftTrigger, rightTrigger),
                new GamePadButtons(buttons),
                new GamePadDPad(Pressed(up), Pressed(down), Pressed(left), Pressed(right)));
        }

        // -1 when only the negative key is down, +1 when only the positive one is, else 0.
        private static float Axis(bool negative, bool positive)
        {
            return (positive ? 1f : 0f) - (negative ? 1f : 0f);
        }

        private static ButtonState Pressed(bool down)
        {
            return down ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
