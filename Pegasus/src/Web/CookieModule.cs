/*
 * At the end of every request, sets the Domain of each response cookie to the request host minus
 * its first label. Hosts with fewer than two dots, and IPv4 addresses, are skipped, and any
 * exception is logged instead of propagated.
 */
using System;
using System.Web;
using log4net;

namespace Pegasus.Web
{
    public class CookieModule : IHttpModule
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(CookieModule));

        private const Char DOT = '.';

        public void Dispose() { }

        public void Init(HttpApplication context)
        {
            context.EndRequest += new EventHandler(onEndRequest);
        }

        private void onEndRequest(Object source, EventArgs e)
        {
            try
            {
                HttpContext ctx = ((HttpApplication)source).Context;

                String hostName = ctx.Request.Url.Host;
                Int32 firstDot = hostName.IndexOf(DOT);
                Int32 lastDot = hostName.LastIndexOf(DOT);

                //no inner dots e.g. "localhost" or dev machine name, or an IP address such as "127.0.0.1"
                if (firstDot == lastDot || ctx.Request.Url.HostNameType == UriHostNameType.IPv4)
                    return;

                String domain = hostName.Substring(firstDot);

                foreach (String cookieKey in ctx.Response.Cookies.AllKeys)
                {
                    ctx.Response.Cookies[cookieKey].Domain = domain;
                }
            }
            catch (Exception ex)
            {
                s_logger.Error(null,ex);
            }
        }
    }
}
