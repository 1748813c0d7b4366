using System;
using System.Configuration;
using System.Net;

namespace Norbezo.Utils
{
    /// <summary>
    /// Network and time helpers
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Indicates if the address of the app setting "InternetCheckURL" answers
        /// </summary>
        /// <param name="timeoutSeconds">How long to wait for the answer</param>
        public static bool CheckInternetConnection(int timeoutSeconds)
        {
            var request = WebRequest.Create(ConfigurationManager.AppSettings["InternetCheckURL"]);
            request.Method = "HEAD";
            request.Timeout = timeoutSeconds * 1000;
            try
            {
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                // An error status is still an answer
                return ex.Response != null;
            }
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC
        /// </summary>
        public static long UnixTimeNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Indicates if the server has the file at this address
        /// </summary>
        public static bool FileExistOnUrl(string url)
        {
            var request = WebRequest.Create(url);
            request.Method = "HEAD";
            try
            {
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
