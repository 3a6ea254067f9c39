/*
 * A WebClient whose every request gets the timeout passed to the constructor.
 */
using System;
using System.Net;

namespace MELROLOR.UserLogin
{
    //带超时(毫秒)的 WebClient
    public class WebClientPro : WebClient
    {
        private readonly int timeout;

        public WebClientPro(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // Without this, WebRequest keeps its default of 100 seconds.
            request.Timeout = timeout;
            return request;
        }
    }
}
