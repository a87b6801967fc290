/*
 * Screen lifecycle stages: transitioning on, active, transitioning off, hidden.
 */
namespace CYLATO
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
