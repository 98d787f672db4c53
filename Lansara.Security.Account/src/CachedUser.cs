/*
 * Holds one user's MAC key, language id and email as a single application cache entry, stored
 * under the user name.
 */
namespace Lansara.Security.Account {
    public class CachedUser {
        public byte[] cryptoKey;
        public int languageId;
        public string emailAddress;

        public CachedUser(byte[] key, int langId, string address) {
            cryptoKey = key;
            languageId = langId;
            emailAddress = address;
        }
    }
}
