using System;
using System.ComponentModel;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Lansara.Security.WebServices;

namespace Lansara.Security
{
	/// <summary>
	/// Signs the user in to the account service and signs the requests of other services with
	/// the session key. LoginComplete and LogoutComplete are raised on the thread that called
	/// LoginUser or LogoutUser.
	/// </summary>
	public class LansaraLogin : Component
	{
		public event LoginEventHandler LoginComplete;
		public event EventHandler LogoutComplete;

		private AccountManager accountManager;
		private string userName;
		private byte[] key;
		private bool waiting;
		private bool authorized;

		public LansaraLogin(IContainer container)
		{
			container.Add(this);
			accountManager = new AccountManager();
		}

		public bool Waiting
		{
			get { return waiting; }
		}

		public bool Authorized
		{
			get { return authorized; }
		}

		/// <summary>
		/// Shows the login dialog and, on OK, logs in without blocking the caller.
		/// </summary>
		public void LoginUser()
		{
			LoginForm loginForm = new LoginForm(accountManager);
			if (loginForm.ShowDialog() != DialogResult.OK)
				return;

			string name = loginForm.UserName;
			AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
			waiting = true;
			accountManager.BeginLogin(name, loginForm.Password, delegate(IAsyncResult result)
			{
				byte[] newKey = null;
				try
				{
					accountManager.EndLogin(result, out newKey);
				}
				catch (Exception)
				{
				}
				operation.PostOperationCompleted(delegate
				{
					userName = name;
					key = newKey;
					authorized = newKey != null;
					waiting = false;
					if (LoginComplete != null)
						LoginComplete(this, new LoginEventArgs(authorized));
				}, null);
			}, null);
		}

		/// <summary>
		/// Logs out through the account service and raises LogoutComplete.
		/// </summary>
		public void LogoutUser()
		{
			if (authorized)
				accountManager.Logout(userName, key);
			authorized = false;
			key = null;
			if (LogoutComplete != null)
				LogoutComplete(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adds the Authorization header that CustomAuthenticationModule checks: the Base64
		/// MACTripleDES of the UTF-8 user name, keyed with the session key, then the user name.
		/// </summary>
		public void AttachCredentials(HttpWebRequest request)
		{
			if (!authorized)
				return;
			MACTripleDES hasher = new MACTripleDES(key);
			string sign = Convert.ToBase64String(hasher.ComputeHash(Encoding.UTF8.GetBytes(userName)));
			request.Headers.Add("Authorization", sign + userName);
		}
	}
}
