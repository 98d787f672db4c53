/*
 * Authenticates SOAP requests in the ASP.NET pipeline by checking a signature carried in the
 * Authorization header. On each AuthenticateRequest, OnEnter splits the header into a 12-character
 * signature and a user name. It loads the user's key, language and email from the application
 * cache, or else from the database, and recomputes a MACTripleDES signature of the name under that
 * key. A mismatch on cached data triggers one database reload and retry before a 401 rejection. On
 * success a CustomAuthenticationEvent is raised; Authenticate subscribers may set the principal,
 * otherwise the event builds a GenericPrincipal itself.
 */
namespace Lansara.Security.Account {
    using System;
    using System.Web;
    using System.Web.Caching;
    using System.Web.Services.Protocols;
    using System.Xml;
    using System.Security.Principal;
    using System.Net;
    using System.IO;
    using System.Text;
    using System.Security.Cryptography;
    using System.Data.SqlClient;


    /// <summary>
    /// After the handlers run, OnAuthenticate copies e.Principal onto the request context if it was
    /// set.
    /// </summary>
    public delegate void CustomAuthenticationEventHandler(object sender, CustomAuthenticationEvent e);
    
    public class CustomAuthenticationModule : System.Web.IHttpModule {
        public event CustomAuthenticationEventHandler Authenticate
        {
            add { eventHandler += value; }
            remove { eventHandler -= value; }
        }

        private CustomAuthenticationEventHandler eventHandler = null;
        private DataAccess dataAccess;

        public CustomAuthenticationModule() {}

        public void Dispose() {}

        /// <summary>
        /// The DataAccess created here supplies the user-attribute query used by
        /// RetrieveUserInfoFromDatabase.
        /// </summary>
        public void Init (HttpApplication app) {
            dataAccess = new DataAccess();
            app.AuthenticateRequest += new EventHandler(this.OnEnter);
        }

        private void OnAuthenticate(CustomAuthenticationEvent e) {
            if (eventHandler!= null)
                eventHandler(this, e);
            else
                e.Authenticate();

            // This runs after the handlers too, so a principal set by a handler replaces whatever
            // is on the context.
            if (e.Principal != null)
                e.Context.User = e.Principal;
        }

        public string ModuleName {
            get {
                return "CustomAuthenticationModule";
            }
        }

        private void OnEnter(Object source, EventArgs eventArgs) {
            HttpApplication app = source as HttpApplication;
            if(app == null)
                return;
            HttpContext context = app.Context;
            Stream stream = context.Request.InputStream;
            // Recorded so the input stream can be put back at this position, both on success and
            // before a wrapped error is thrown.
            long pos = stream.Position;
            string soapAction = context.Request.ServerVariables["HTTP_SOAPACTION"];
            // Requests without a SOAPAction header pass through without being authenticated by
            // this module.
            if(soapAction == null)
                return;

            string userName = "";
            int languagePref = 1033;
            string email = "";
            
            string authorization = context.Request.Headers["Authorization"];
            if(authorization == null || authorization.Length < 12) {
                WriteNotAuthorizedResponse(context.Response);
                return;
            }
                                                            
            // A MACTripleDES MAC is 8 bytes, and Base64 of 8 bytes is always 12 characters (11
            // data characters plus one '='), which fixes the split point; a header of 12 signature
            // characters followed by "user1" gives userName "user1".
            string clientSign = authorization.Substring(0, 12);
            userName = authorization.Substring(12);
            try {
                byte[] token = null;

                // True means the values came from the cache, so a signature mismatch below can
                // still be retried against the database.
                bool shouldRetrieveFromDB = CheckCacheForUserInfo(context.Cache, userName, ref token, ref languagePref, ref email);

                if(!shouldRetrieveFromDB && !RetrieveUserInfoFromDatabase(context.Cache, userName, ref token, ref languagePref, ref email)) {
                    WriteNotAuthorizedResponse(context.Response);
                    return;
                }

                // Runs at most twice: once with the first key found and, if that key came from the
                // cache and fails, once more with a freshly loaded key.
                while (true) {
                    // The token is a 16-byte GUID, a valid two-key TripleDES key length.
                    MACTripleDES tripleDESHasher = new MACTripleDES(token);
                    UTF8Encoding utf8encoder = new UTF8Encoding();
                    byte[] inData = utf8encoder.GetBytes(userName);
                    byte[] gensign = tripleDESHasher.ComputeHash(inData);
                    string serverSign = Convert.ToBase64String(gensign);
                
                    if(serverSign == clientSign)
                        break;

                    if (shouldRetrieveFromDB) {
                        shouldRetrieveFromDB = false;

                        if(!RetrieveUserInfoFromDatabase(context.Cache, userName, ref token, ref languagePref, ref email)) {
                            WriteNotAuthorizedResponse(context.Response);
                            return;
                        }
                    } else {
                        WriteNotAuthorizedResponse(context.Response);
                        return;
                    }
                }

                OnAuthenticate(new CustomAuthenticationEvent(context, userName, languagePref, email));
                stream.Position = pos;
            } catch (Exception exc) {
                // HTTP protocol errors propagate as they are; every other failure becomes a SOAP
                // fault with code "Load" that wraps the original exception.
                if (exc is WebException) {
                    WebException webEx = exc as WebException;
                    if (webEx.Status == WebExceptionStatus.ProtocolError)
                        throw webEx;
                }
                stream.Position = pos;
                XmlQualifiedName faultQualifier = new XmlQualifiedName("Load");
                throw new SoapException("Unable to read SOAP request", faultQualifier, exc);
            }
        }

        /// <summary>
        /// CompleteRequest skips the remaining pipeline events, so nothing further handles a
        /// rejected call.
        /// </summary>
        private void WriteNotAuthorizedResponse(HttpResponse res) {
            res.ContentType = "text/xml";
            res.StatusCode = 401;
            res.AppendHeader("WWW-Authenticate", "LansaraCustomAuthentication");
            res.Write("Unauthorized Request.");
            res.Flush();
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }        

        /// <summary>
        /// A missing entry, or one of another type (the cast failure is swallowed), leaves the
        /// defaults: null key, language 1033 and empty email. It returns true only on a hit.
        /// </summary>
        private bool CheckCacheForUserInfo(Cache cache, string name, ref byte[] token, ref int languagePref, ref string emailAddress)
        {
            object val = null;
            bool retVal = false;

            try {
                val = cache.Get(name);
                if(val != null) {
                    CachedUser o = (CachedUser)val;
                    token = o.cryptoKey;
                    languagePref = o.languageId;
                    emailAddress = o.emailAddress;
                    retVal = true;
                }
            }
            catch {}

            if(!retVal) {
                token = null;
                languagePref = 1033; // english
                emailAddress = "";
            }

            return retVal;
        }

        /// <summary>
        /// Folds the query's name/value rows into the outputs. "Key" is parsed from a GUID string
        /// to 16 bytes, "Email" and "PreferredLanguageId" are copied, and other names are ignored.
        /// Any failure, such as a malformed GUID, a non-numeric language or a connection error, is
        /// swallowed, and the method then returns false with the outputs reset.
        /// </summary>
        private bool RetrieveUserInfoFromDatabase(Cache cache, string name, ref byte[] token, ref int languagePref, ref string emailAddress)
        {
            bool retVal = false;

            try {
                dataAccess.getAttributes.Parameters["@UserName"].Value = name;
                // The connection is opened on every call and closed in finally, even when reading
                // throws.
                dataAccess.getAttributes.Connection.Open();
                SqlDataReader reader = dataAccess.getAttributes.ExecuteReader();

                while (reader.Read()) {
                    string attribName = reader.GetString(0);
                    string attribValue = reader.GetString(1);

                    switch(attribName) {
                        case "Key":
                            Guid tokenGuid = new Guid(attribValue);
                            token = tokenGuid.ToByteArray();
                            break;
                        case "Email":
                            emailAddress = attribValue;
                            break;
                        case "PreferredLanguageId":
                            languagePref = Convert.ToInt32(attribValue);
                            break;
                    }
                }

                reader.Close();

                // The entry uses a sliding two-minute expiry with no absolute limit, so it stays
                // cached while requests keep touching it and drops out after two idle minutes.
                if(token != null) {
                    cache.Insert(name, new CachedUser(token, languagePref, emailAddress), null, DateTime.MaxValue, TimeSpan.FromMinutes(2));

                    retVal = true;
                }
            } catch {}
            finally {
                dataAccess.getAttributes.Connection.Close();
            }

            if(!retVal) {
                token = null;
                languagePref = 1033; // English
                emailAddress = "";
            }

            return retVal;
        }
    }
        
    /// <summary>
    /// Carries the request context and the built identity to Authenticate handlers, and holds the
    /// principal they choose.
    /// </summary>
    public class CustomAuthenticationEvent : EventArgs {
        private IPrincipal iprincipal;
        private HttpContext context;
        private LansaraIdentity identity;
        
        public CustomAuthenticationEvent(HttpContext requestContext) {
            context = requestContext;
        }

        public CustomAuthenticationEvent(HttpContext requestContext, string name, int langPreference, string emailAddress) {
            context = requestContext;
            identity = new LansaraIdentity(name, langPreference, emailAddress);
        }

        public HttpContext Context {
            get {
                return context;
            }
        }

        public IPrincipal Principal {
            get {
                return iprincipal;
            }

            set {
                iprincipal = value;
            }
        }

        /// <summary>
        /// Used when no handler is attached: it wraps the identity in a GenericPrincipal with no
        /// roles and sets it on the context directly.
        /// </summary>
        public void Authenticate() {
            iprincipal = new GenericPrincipal(identity, null);
            context.User = iprincipal;
        }
    }

}
