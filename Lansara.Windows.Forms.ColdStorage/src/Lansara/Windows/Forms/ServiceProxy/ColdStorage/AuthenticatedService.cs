using Lansara.Security;
using Lansara.Windows.Forms.ColdStorage.Services;

namespace Lansara.Windows.Forms.ServiceProxy.ColdStorage
{
	/// <summary>
	/// Summary description for AuthenticatedService.
	/// </summary>
	public class AuthenticatedService : Lansara.Windows.Forms.ColdStorage.Services.ColdStorageWebService
	{
		private LansaraLogin login;

		/// <summary>
		/// Instantiate service with login credentials
		/// </summary>
		public AuthenticatedService(LansaraLogin login)
		{
			this.login = login;
		}

		/// <summary>
		/// Overload GetWebRequest to attach Identity credentials
		/// </summary>
		/// <param name="uri"></param>
		/// <returns></returns>
		protected override System.Net.WebRequest GetWebRequest(System.Uri uri)
		{
			// The cast holds for http and https addresses, where the base creates an
			// HttpWebRequest; other schemes would throw InvalidCastException here.
			System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)base.GetWebRequest (uri); 

			if (login != null)
			{
				login.AttachCredentials(request);
			}
			return request;
		}
	}
}
