/*
 * Turns a networking exception into a localized message shown in the standard A/B message box.
 * GetErrorMessage runs before the base constructor and tests the exception in a fixed order: gamer
 * privilege, split by trial mode; three session join errors; network unavailable; any other
 * network exception; and finally a generic message for everything else.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
#endregion

namespace CYLATO
{
	/// <summary>
	/// This derived from the MessageBoxScreen class. Depending on the type of network
	/// exception, the message box text varies.
	/// </summary>
	class NetworkErrorScreen : MessageBoxScreen
	{
		public NetworkErrorScreen(Exception exception) : base(GetErrorMessage(exception))
		{ 
		}

		private static string GetErrorMessage(Exception exception)
		{
			// Check if the exception was thrown because the user doesn't have the required gamer privilege
			GamerPrivilegeException gamerException = exception as GamerPrivilegeException;
			if (gamerException != null)
			{
				// Check if the exception was caused by trial mode
				if (Guide.IsTrialMode)
				{
					return Resources.ErrorTrialMode;
				}
				return Resources.ErrorGamerPrivilege;
			}

			// Check if the exception was thrown because the user tried to join a session that was full
			NetworkSessionJoinException joinException = exception as NetworkSessionJoinException;
			if (joinException != null)
			{
				// Join errors other than these three fall through to the later checks.
				switch (joinException.JoinError)
				{
					case NetworkSessionJoinError.SessionFull:
						return Resources.ErrorSessionFull;

					case NetworkSessionJoinError.SessionNotFound:
						return Resources.ErrorSessionNotFound;

					case NetworkSessionJoinError.SessionNotJoinable:
						return Resources.ErrorSessionNotJoinable;
				}
			}

			// Check if the exception was caused by network access being unavailable
			if (exception is NetworkNotAvailableException)
			{
				return Resources.ErrorNetworkNotAvailable;
			}

			// Check if the exception was due to a generic networking error
			if (exception is NetworkException)
			{
				return Resources.ErrorNetwork;
			}

			// Otherwise this is a generic error, so just return the description of the error
			return Resources.ErrorUnknown;
		}
	}
}
