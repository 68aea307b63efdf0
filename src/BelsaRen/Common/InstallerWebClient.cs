/*
 * Extends WebClient so that each web request it builds sets a 1 MB receive buffer on its service
 * point.
 */
using System;
using System.Net;

namespace BelsaRen.Common
{
    class InstallerWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var req = base.GetWebRequest(address);
            ((HttpWebRequest)req).ServicePoint.ReceiveBufferSize = 1024 * 1024;
            return req;
        }
    }
}
