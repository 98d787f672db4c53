/*
 * Extends a GenericIdentity with a language id and an email address, which callers read back by
 * key.
 */
namespace Lansara.Security.Account {
    using System.Security.Principal;
    
    public class LansaraIdentity : GenericIdentity
    {
        private int langPref;
        private string emailAddress;

        public LansaraIdentity(string name, int preferredLanguage, string email) : base(name) {
            langPref = preferredLanguage;
            emailAddress = email;
        }
        /// <summary>
        /// Returns the boxed language id for "Lang_Preference", the email for "PreferredEmail", and
        /// null for any other key.
        /// </summary>
        public object GetProfileObject(string objName) {
            switch(objName) {
                case "Lang_Preference":
                    return(langPref);
                case "PreferredEmail":
                    return(emailAddress);
            }
            return null;
        }
    }
}
