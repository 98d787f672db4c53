using System;

namespace Lansara.Security
{
	/// <summary>
	/// Data of LoginComplete: whether the login attempt succeeded.
	/// </summary>
	public class LoginEventArgs : EventArgs
	{
		private bool successful;

		public LoginEventArgs(bool successful)
		{
			this.successful = successful;
		}

		public bool Successful
		{
			get { return successful; }
		}
	}
}
