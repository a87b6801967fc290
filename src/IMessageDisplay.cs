/*
 * A drawable, updatable component that shows formatted messages with their parameters.
 */
using Microsoft.Xna.Framework;

namespace CYLATO
{
    interface IMessageDisplay : IDrawable, IUpdateable
    {
        void ShowMessage(string message, params object[] parameters);
    }
}
