/*
 * Checks that CheckInternetConnection is false while nothing listens and true once a local
 * HttpListener answers, even with 404. The assertions hold only when the InternetCheckURL setting
 * names that listener's address.
 */
using System.Net;
using Norbezo.Utils;
using Xunit;

namespace Manager.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void TheConnectionIsUpOnlyWhileTheConfiguredAddressAnswers()
        {
            Assert.False(Common.CheckInternetConnection(2));
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:48213/");
                listener.Start();
                // One request is served, which is enough for the single HEAD check.
                listener.BeginGetContext(result =>
                {
                    var context = listener.EndGetContext(result);
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }, null);
                Assert.True(Common.CheckInternetConnection(2));
            }
        }
    }
}
