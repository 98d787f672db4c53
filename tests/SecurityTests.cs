/*
 * Exercises account creation, login, logout and request signing against the running services. Each
 * test makes a new random user name so accounts from earlier runs are unlikely to clash. Dialogs
 * are answered by timers armed through Services before the call that shows them. The last test
 * checks that the storage service accepts only requests carrying the session's credentials.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Lansara.Security;
using Lansara.Security.WebServices;
using Xunit;

namespace Lansara.Tests
{
	public class SecurityTests
	{
		[Fact]
		public void NewAccountFromTheLoginDialogThenLogsIn()
		{
			string name = "user" + Guid.NewGuid().ToString("N").Substring(0, 12);
			LansaraLogin login = new LansaraLogin(new Container());
			// Both timers are armed before the login starts. The login dialog's create-account
			// button is clicked first. The account form that follows has its email filled and is
			// accepted through its OK button, because its button argument is null.
			Services.AnswerDialog("CreateAccountForm", form => Services.SetMember(form, "emailTextBox", name + "@mail.example"), null);
			Services.AnswerDialog("LoginForm", delegate(Form form)
			{
				Services.SetMember(form, "UserName", name);
				Services.SetMember(form, "Password", "secret");
			}, "createAccountButton");

			Assert.True(Services.Complete(login).Successful);
			Assert.True(login.Authorized);
		}

		[Fact]
		public void TakenNameIsRefusedWithItsReturnCode()
		{
			string name = Services.NewAccount();
			// The name was just registered by NewAccount, so the call fails. The return code
			// arrives inside the SOAP fault's detail XML, not as a return value.
			SoapException refused = Assert.Throws<SoapException>(() => new AccountManager().CreateNewLogin(name, "other", 1033, "x@mail.example"));
			Assert.Contains("ReturnCode=\"2\"", refused.Detail.OuterXml);
		}

		[Fact]
		public void LogsInAndOut()
		{
			LansaraLogin login = Services.SignedIn(Services.NewAccount());
			bool loggedOut = false;
			login.LogoutComplete += delegate { loggedOut = true; };

			login.LogoutUser();

			Assert.True(loggedOut);
			Assert.False(login.Authorized);
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			LansaraLogin login = new LansaraLogin(new Container());

			Assert.False(Services.Login(login, Services.NewAccount(), "wrong").Successful);
			Assert.False(login.Authorized);
		}

		[Fact]
		public void OnlyRequestsSignedWithTheSessionKeyPassTheModule()
		{
			string name = Services.NewAccount();
			LansaraLogin login = Services.SignedIn(name);

			using (HttpWebResponse signed = Services.GetServiceName(login.AttachCredentials))
			{
				Assert.Equal(HttpStatusCode.OK, signed.StatusCode);
				Assert.Contains("LANSARA ColdStorage Service", new System.IO.StreamReader(signed.GetResponseStream()).ReadToEnd());
			}
			using (HttpWebResponse unsigned = Services.GetServiceName(request => { }))
			{
				Assert.Equal(HttpStatusCode.Unauthorized, unsigned.StatusCode);
				Assert.Equal("Unauthorized Request.", new System.IO.StreamReader(unsigned.GetResponseStream()).ReadToEnd());
			}
			byte[] wrongKey = Guid.NewGuid().ToByteArray();
			// A TripleDES MAC of the name under a random 16-byte key, base64 encoded and followed
			// directly by the name, gives an Authorization header whose signature does not match
			// the session key.
			string wrongSign = Convert.ToBase64String(new MACTripleDES(wrongKey).ComputeHash(Encoding.UTF8.GetBytes(name)));
			using (HttpWebResponse forged = Services.GetServiceName(request => request.Headers.Add("Authorization", wrongSign + name)))
				Assert.Equal(HttpStatusCode.Unauthorized, forged.StatusCode);
			// Calls to these methods without any credentials are expected to fail with HTTP 500
			// rather than 401. GetResponse throws, so the status is read from the exception's
			// response.
			foreach (string method in new[] { Services.Ads + "/ActivateUser", Services.Storage + "/CreateStorage" })
			{
				WebRequest anonymous = WebRequest.Create(method);
				anonymous.Method = "POST";
				anonymous.ContentLength = 0;
				WebException refused = Assert.Throws<WebException>(() => anonymous.GetResponse());
				Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)refused.Response).StatusCode);
			}
		}
	}
}
