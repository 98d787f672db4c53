/*
 * Shared helpers that drive the real login dialogs and web services. The dialog helpers start a
 * WinForms timer before the code that shows a modal dialog. The timer ticks inside that dialog's
 * message loop, finds the form, fills it by reflection and clicks a button. Complete then pumps
 * messages until the login finishes, so AnswerDialog has to be called before Complete or Login.
 * Test parallelization is turned off for the whole assembly, because the timers scan every open
 * form of the process.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Lansara.Security;
using Lansara.Security.WebServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lansara.Tests
{
	/// <summary>
	/// The services that start-services.sh starts, and a user signed in through LansaraLogin's
	/// own dialog.
	/// </summary>
	static class Services
	{
		public const string Ads = "http://127.0.0.1:8090/ads/Banners.asmx";
		public const string Storage = "http://127.0.0.1:8090/storage/ColdStorageWebService.asmx";

		public static string NewAccount()
		{
			// The first 12 hex digits of a new Guid give a fresh name on each call, such as
			// user3f2a9c1b07de.
			string name = "user" + Guid.NewGuid().ToString("N").Substring(0, 12);
			new AccountManager().CreateNewLogin(name, "secret", 1033, name + "@mail.example");
			return name;
		}

		/// <summary>
		/// Fills the next modal dialog of that name through its own members, then clicks the
		/// named button (its OK button when null).
		/// </summary>
		public static void AnswerDialog(string formName, Action<Form> fill, string button)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// The timer keeps ticking every 100 ms until a visible modal form with that name
				// exists. If several forms match, the last one in OpenForms wins. Stopping the
				// timer before filling makes it answer a single dialog.
				Form form = null;
				foreach (Form open in Application.OpenForms)
					if (open.Name == formName && open.Modal && open.Visible)
						form = open;
				if (form == null)
					return;
				timer.Stop();
				fill(form);
				// The named button is read from a private instance field, so the argument must be
				// the field's name, not the button's text.
				if (button == null)
					form.AcceptButton.PerformClick();
				else
					((Button)form.GetType().GetField(button, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();
			};
			timer.Start();
		}

		/// <summary>
		/// Clicks the button of that text on the next modal dialog that has one, such as a
		/// message box; the newest dialog first.
		/// </summary>
		public static void Answer(string button)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// Forms are scanned from the end of OpenForms, so the newest modal dialog is tried
				// first. Only the form's direct children are searched. Ampersands are stripped so
				// that a caption of "&Yes" matches "Yes".
				for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
				{
					Form open = Application.OpenForms[i];
					if (open.Modal && open.Visible)
						foreach (Control c in open.Controls)
							if (c is Button && c.Text.Replace("&", "") == button)
							{
								timer.Stop();
								((Button)c).PerformClick();
								return;
							}
				}
			};
			timer.Start();
		}

		public static void SetMember(object target, string name, object value)
		{
			// A property of any visibility is tried first. Without one, the name must be a private
			// field holding a control; its Text takes the value, which must then be a string.
			PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (property != null)
				property.SetValue(target, value);
			else
				((Control)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target)).Text = (string)value;
		}

		/// <summary>
		/// LoginUser, then pumps messages until LoginComplete.
		/// </summary>
		public static LoginEventArgs Complete(LansaraLogin login)
		{
			LoginEventArgs completed = null;
			LoginEventHandler handler = delegate(object sender, LoginEventArgs e) { completed = e; };
			login.LoginComplete += handler;
			login.LoginUser();
			// Waiting is true straight after LoginUser, so the result only arrives later through
			// the pumped message loop.
			Assert.True(login.Waiting);
			DateTime end = DateTime.Now.AddSeconds(60);
			// DoEvents lets the AnswerDialog timer fire and the completion event arrive. After 60
			// seconds the loop gives up and the NotNull assertion fails.
			while (completed == null && DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			// Unhooking the handler keeps later logins on the same object from writing into this
			// call's local.
			login.LoginComplete -= handler;
			Assert.NotNull(completed);
			Assert.False(login.Waiting);
			return completed;
		}

		public static LoginEventArgs Login(LansaraLogin login, string name, string password)
		{
			AnswerDialog("LoginForm", delegate(Form form)
			{
				SetMember(form, "UserName", name);
				SetMember(form, "Password", password);
			}, null);
			return Complete(login);
		}

		public static LansaraLogin SignedIn(string name)
		{
			LansaraLogin login = new LansaraLogin(new Container());
			Assert.True(Login(login, name, "secret").Successful);
			return login;
		}

		/// <summary>
		/// A SOAP request to the storage service's GetServiceName; sign adds credentials.
		/// </summary>
		public static HttpWebResponse GetServiceName(Action<HttpWebRequest> sign)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Storage);
			request.Method = "POST";
			request.ContentType = "text/xml; charset=utf-8";
			// The SOAPAction header and the envelope both name GetServiceName. The sign delegate
			// runs before the body is written, because headers can no longer change once
			// GetRequestStream has been called.
			request.Headers.Add("SOAPAction", "\"http://www.storage-service.example/ColdStorage/GetServiceName\"");
			sign(request);
			byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><GetServiceName xmlns=\"http://www.storage-service.example/ColdStorage/\" /></soap:Body></soap:Envelope>");
			using (Stream stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);
			// Error statuses such as 401 surface as a WebException. Returning its response lets
			// callers assert on the status, and only failures with no response propagate.
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				return (HttpWebResponse)e.Response;
			}
		}
	}
}
