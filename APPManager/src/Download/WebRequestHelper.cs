using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using I4Framework;

namespace APPManager.Download
{
    /// <summary>
    /// Posts a JSON body to one of the app store's servlets (the base URL + the servlet name) with the Basic
    /// credentials its caller passes, through the proxy the app manager is set to use, and hands the reply to
    /// the caller's callback. Progress read through WebRequestState goes out as UpdateDownloadProgressBarValue
    /// + appid messages (0-100); a request that fails raises OnRequestFailedEvent and sends the WebException
    /// (and, with a reply, WebResponseStatusCode) messages.
    /// </summary>
    public class WebRequestHelper
    {
        public delegate void RequestFailedDelegate(object sender, EventArgs e);

        public event RequestFailedDelegate OnRequestFailedEvent;

        public delegate void ResponseDelegate(HttpWebResponse response);

        /// <summary>The app the request is for; it names the progress message group.</summary>
        public string appid = "";

        /// <summary>The proxy of every request; MainContent.m_proxy once InitWebRequestHelper has run.</summary>
        private static Func<object> proxy = () => null;

        private readonly string baseUrl;
        private readonly string user;
        private readonly string password;
        private HttpWebRequest request;
        private int lastPercent = -1;

        public WebRequestHelper(string baseUrl, string user, string password)
        {
            this.baseUrl = baseUrl;
            this.user = user;
            this.password = password;
        }

        /// <summary>Called once when the app manager starts: from then on the requests go through the proxy
        /// MainContent holds at the time of each request.</summary>
        public static void InitWebRequestHelper()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            proxy = () => MainContent.m_proxy;
        }

        /// <summary>
        /// Posts the JSON and calls back with the IAsyncResult of the reply, whose AsyncState is the
        /// WebRequestState (the callback ends the request). gzip asks the server for a compressed reply, which
        /// the readers of text replies unpack; binary downloads leave it off so the length gives the progress.
        /// </summary>
        public void Servlet(string json, string servletName, AsyncCallback callback, bool gzip = false)
        {
            try
            {
                request = (HttpWebRequest)WebRequest.Create(baseUrl + servletName);
                IWebProxy webProxy = proxy() as IWebProxy;
                if (webProxy != null)
                {
                    request.Proxy = webProxy;
                }
                CredentialCache credentialCache = new CredentialCache();
                credentialCache.Add(new Uri(baseUrl), "Basic", new NetworkCredential(user, password));
                request.Credentials = credentialCache;
                request.Method = "POST";
                request.KeepAlive = false;
                request.ContentType = "application/x-www-form-urlencoded";
                request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                request.ServicePoint.Expect100Continue = false;
                request.Timeout = Convert.ToInt32(Func.GetAppCommonProperty("WebRequestHelper_TimeOut", "100000"));
                if (gzip)
                {
                    request.Headers.Add("Accept-Encoding", "gzip");
                }
                byte[] body = Encoding.UTF8.GetBytes(json);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                WebRequestState state = new WebRequestState();
                state.request = request;
                state.transferStart = DateTime.Now;
                state.respInfoCB = ResponseInfo;
                state.progCB = Progress;
                IAsyncResult result = request.BeginGetResponse(callback, state);
                // An asynchronous request keeps no time limit of its own: past the timeout it is aborted,
                // and the callback then ends it with the WebException of the abort.
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, TimedOut, request, request.Timeout, true);
            }
            catch (Exception ex)
            {
                Failed(ex);
            }
        }

        /// <summary>Posts the JSON and calls back with the reply. An error reply comes to the callback too, which
        /// reads its status (AppInfo).</summary>
        public void Servlet(string json, string servletName, ResponseDelegate callback, bool gzip)
        {
            Servlet(json, servletName, new AsyncCallback(result =>
            {
                try
                {
                    HttpWebResponse response;
                    try
                    {
                        response = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result);
                    }
                    catch (WebException ex) when (ex.Response is HttpWebResponse)
                    {
                        response = (HttpWebResponse)ex.Response;
                    }
                    Func.SendMessage(this, Define.MessageType.UpdateStatus, response.StatusCode, "WebResponseStatusCode");
                    callback(response);
                }
                catch (Exception ex)
                {
                    Failed(ex);
                }
            }), gzip);
        }

        public void AbortDownloading()
        {
            if (request != null)
            {
                request.Abort();
            }
        }

        private void TimedOut(object state, bool timedOut)
        {
            if (timedOut)
            {
                Func.SystemLogger(Define.LogStatus.Warn, this, "[TimedOut] " + ((HttpWebRequest)state).RequestUri);
                Func.SendMessage(this, Define.MessageType.UpdateStatus, HttpStatusCode.RequestTimeout, "WebResponseStatusCode");
                ((HttpWebRequest)state).Abort();
            }
        }

        private void ResponseInfo(string statusDescription, string contentLength)
        {
            Func.SystemLogger(Define.LogStatus.Debug, this, "[ResponseInfo] " + appid + " " + statusDescription + " " + contentLength);
        }

        private void Progress(long bytesRead, double percent, double kbps)
        {
            int value = (int)percent;
            if (value != lastPercent)
            {
                lastPercent = value;
                Func.SendMessage(this, Define.MessageType.UpdateUI, value, "UpdateDownloadProgressBarValue" + appid);
            }
        }

        private void Failed(Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            WebException webException = ex as WebException;
            if (webException != null)
            {
                HttpWebResponse response = webException.Response as HttpWebResponse;
                if (response != null)
                {
                    Func.SendMessage(this, Define.MessageType.UpdateStatus, response.StatusCode, "WebResponseStatusCode");
                }
                Func.SendMessage(this, Define.MessageType.UpdateStatus, webException, "WebException");
            }
            if (OnRequestFailedEvent != null)
            {
                OnRequestFailedEvent(this, new I4EventArgs(Define.Status.EXCEPTION, ex.Message));
            }
        }
    }
}
