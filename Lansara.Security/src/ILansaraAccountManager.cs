/*
 * Declares the login, logout, preference and credential operations an account manager offers.
 */
using System.Net;

namespace Lansara.Security
{
	public interface ILansaraAccountManager
	{
		void Login();
		void Logout();
		void AllowAccountCreation(bool preference);
		void AllowPasswordPrompt(bool preference);
		NetworkCredential GetCredential();
	}
}
