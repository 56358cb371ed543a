/*
 * Starts WebHost.exe under mono as a separate process, on a free loopback port, and sends it HTTP
 * requests. The process serves the examples/WebSite folder, found by walking up from the test's
 * base directory. Request sets the Host header so the site sees a named host, which decides the
 * cookie's domain. The test checks the cookie set from the name query value and the page text on a
 * first visit, without a name, addressed by IP address, and on a postback built from the page's
 * own fields.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Web
{
    /// <summary>
    /// Serves examples/WebSite through the WebHost stand-in: CookieModule and MasterPageEx as ASP.NET runs them.
    /// </summary>
    [TestClass]
    public class WebSiteTest
    {
        private string m_url;

        [TestMethod]
        public void ServeSiteTest()
        {
            string site = AppDomain.CurrentDomain.BaseDirectory;
            // Each step drops the last folder; if no ancestor holds the site's Web.config,
            // GetDirectoryName eventually returns null and Path.Combine throws.
            while ( !File.Exists( Path.Combine( site, "examples", "WebSite", "Web.config" ) ) )
                site = Path.GetDirectoryName( site.TrimEnd( Path.DirectorySeparatorChar ) );
            site = Path.Combine( site, "examples", "WebSite" );

            TcpListener free = new TcpListener( IPAddress.Loopback, 0 );
            free.Start();
            // Port 0 lets the system choose a free port, which is released at once for the server
            // to bind.
            int port = ( (IPEndPoint) free.LocalEndpoint ).Port;
            free.Stop();
            m_url = "http://127.0.0.1:" + port + "/Default.aspx";

            string host = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "WebHost.exe" );
            ProcessStartInfo start = new ProcessStartInfo( "mono", "\"" + host + "\" " + port + " \"" + site + "\"" );
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using ( Process server = Process.Start( start ) )
            {
                try
                {
                    // Waits for the server's first output line, which must start with 'Serving',
                    // before any request is sent.
                    StringAssert.StartsWith( server.StandardOutput.ReadLine(), "Serving" );

                    string cookie;
                    string page = Request( "?name=Ada", null, out cookie );
                    // Under the named host the cookie carries the configured domain.
                    StringAssert.Contains( cookie, "name=Ada; domain=.example.com" );
                    StringAssert.Contains( page, ">Ada</span>" );
                    StringAssert.Contains( page, ">first time</span>" );

                    // Without a name in the query the page greets a stranger.
                    StringAssert.Contains( Request( "", null, out cookie ), ">stranger</span>" );

                    // addressed by IP address, the cookie keeps the host's own domain
                    using ( WebResponse response = WebRequest.Create( m_url + "?name=Ada" ).GetResponse() )
                        StringAssert.Contains( response.Headers[ "Set-Cookie" ], "name=Ada; path=/" );

                    // The button is posted under its ASP.NET client name, with '$' escaped as %24.
                    string form = "ctl00%24Main%24PostButton=Post+back";
                    // Every input on the first page whose name starts with two underscores is
                    // copied into the form with its value escaped, so the post is handled as a
                    // postback.
                    foreach ( Match field in Regex.Matches( page, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"" ) )
                        form += "&" + field.Groups[ 1 ].Value + "=" + Uri.EscapeDataString( field.Groups[ 2 ].Value );
                    StringAssert.Contains( Request( "?name=Ada", form, out cookie ), ">postback</span>" );
                }
                finally
                {
                    // Kill and WaitForExit run even after a failed assertion, so the server
                    // process does not outlive the test.
                    server.Kill();
                    server.WaitForExit();
                }
            }
        }

        /// <summary> Gets the page (or posts the form to it) as the host www.example.com; gives the page and its Set-Cookie. </summary>
        private string Request( string query, string form, out string cookie )
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create( m_url + query );
            // The Host header carries this name while the connection still goes to the loopback
            // port in m_url.
            request.Host = "www.example.com";
            if ( form != null )
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.ASCII.GetBytes( form );
                using ( Stream stream = request.GetRequestStream() )
                    stream.Write( body, 0, body.Length );
            }
            using ( HttpWebResponse response = (HttpWebResponse) request.GetResponse() )
            using ( StreamReader reader = new StreamReader( response.GetResponseStream() ) )
            {
                // The header indexer gives null when the response sets no cookie.
                cookie = response.Headers[ "Set-Cookie" ];
                return reader.ReadToEnd();
            }
        }
    }
}
