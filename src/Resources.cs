/*
 * The game's interface strings, in English.
 */
namespace CYLATO
{
    /// <summary>
    /// Every member is a const string, so its text is copied into the code that uses it when that
    /// code is compiled; an edited text reaches another assembly only once that assembly is
    /// rebuilt.
    /// </summary>
    public static class Resources
    {
        public const string ConfirmExitSample = "Are you sure you want to exit?";
        /// <summary>
        /// The \n splits the message onto two lines. The other texts that contain one are split the
        /// same way, so keep each part short enough for its dialog.
        /// </summary>
        public const string ConfirmForceStartGame = "Not all players are ready.\nStart the game anyway?";
        public const string ConfirmQuitGame = "Are you sure you want to quit this game?";
        public const string EndSession = "End Session";
        public const string ErrorGamerPrivilege = "This profile does not have permission\nto play on LIVE.";
        public const string ErrorNetwork = "There was an error while\naccessing the network.";
        public const string ErrorNetworkNotAvailable = "Networking is not available.";
        public const string ErrorSessionFull = "This session is already full.";
        public const string ErrorSessionNotFound = "Session not found. It may have ended,\nor there may be no network connectivity.";
        public const string ErrorSessionNotJoinable = "You must wait for the host to return to\nthe lobby before you can join this session.";
        public const string ErrorTrialMode = "This functionality is not available\nin trial mode.";
        public const string ErrorUnknown = "Oops! Something went wrong.";
        public const string Exit = "Exit";
        /// <summary>
        /// Starts with a space so it stays apart from the text it is appended to; for example,
        /// "Player" plus this becomes "Player (host)".
        /// </summary>
        public const string HostSuffix = " (host)";
        public const string LeaveSession = "Leave Session";
        public const string Loading = "Loading";
        public const string Lobby = "Lobby";
        public const string MainMenu = "Main Menu";
        public const string Paused = "Paused";
        public const string PlayerMatch = "Unlock Full Game";
        public const string QuitGame = "Quit Game";
        public const string ResumeGame = "Resume Game";
        public const string ReturnToLobby = "Return to Lobby";
        public const string SelectGameMode = "Select Game Mode";
        public const string SinglePlayer = "Play";
    }
}
