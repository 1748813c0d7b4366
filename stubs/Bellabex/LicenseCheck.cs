// Stand-in for the maker's licence library Bellabex.LicenseCheck: it decodes nothing, so the
// Manager gets no FTP password from it.
namespace Bellabex.LicenseCheck
{
    public static class Utils
    {
        /// <summary>
        /// Hands back no password: the real decoding is not part of this project
        /// </summary>
        public static string DecryptString(string cipherText, string key)
        {
            return null;
        }
    }
}
