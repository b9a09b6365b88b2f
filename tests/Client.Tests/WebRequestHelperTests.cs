/*
 * Drives WebRequestHelper.Servlet against a local HttpListener that each test starts with its own
 * handler. The cases are a post echoed back after a Basic challenge, a 500 handed to a response
 * callback, a port nobody listens on, and a request aborted while the server holds it. Callbacks
 * run on other threads, so most tests wait on a ManualResetEvent for at most ten seconds. The
 * no-server case checks its flags right after Servlet returns.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using APPManager.Download;
using Xunit;

namespace Client.Tests
{
    public class WebRequestHelperTests
    {
        /// <summary>An HTTP server on 127.0.0.1 that answers each request with the given handler.</summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;

            public Server(Action<HttpListenerContext> handler)
            {
                // Binding port 0 lets the system pick a free port; the probe is stopped at once so
                // HttpListener can take that port.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // HttpListener prefixes must end in '/'. Servlet's second argument is expected to
                // be appended after this.
                Url = "http://127.0.0.1:" + port + "/servlet/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Requests are served one at a time on a background thread, which cannot keep the
                // process alive. Dispose closes the listener, GetContext then throws, and the
                // empty catch ends the loop.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext context = listener.GetContext();
                            handler(context);
                            // Closing the response sends what the handler wrote and ends the
                            // exchange.
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        private static void Reply(HttpListenerContext context, int status, byte[] body)
        {
            context.Response.StatusCode = status;
            // The length is set before writing, so the body goes out in one piece rather than
            // chunked.
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>Asks for Basic credentials, then answers the authenticated post with the path, body and user.</summary>
        private static void Echo(HttpListenerContext context)
        {
            string auth = context.Request.Headers["Authorization"];
            // The first request comes without credentials; a 401 with a Basic challenge makes the
            // client send it again with them.
            if (auth == null)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"servlet\"");
                Reply(context, 401, new byte[0]);
                return;
            }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            // Substring(6) drops "Basic " and leaves the Base64 "user:password".
            string user = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
            // The reply joins path, body, user and the Accept-Encoding header with '|'.
            Reply(context, 200, Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath + "|" + body + "|" + user + "|" + context.Request.Headers["Accept-Encoding"]));
        }

        private static string Read(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void ServletPostsTheJsonWithTheCredentialsAndHandsOnTheReply()
        {
            using (Server server = new Server(Echo))
            {
                string reply = null;
                ManualResetEvent done = new ManualResetEvent(false);
                // Here the callback gets the IAsyncResult, whose AsyncState holds the request, and
                // ends the response itself.
                new WebRequestHelper(server.Url, "servlet", "secret").Servlet("{\"ID\":\"A1\"}", "AppIcon", result =>
                {
                    WebRequestState state = (WebRequestState)result.AsyncState;
                    using (HttpWebResponse response = (HttpWebResponse)state.request.EndGetResponse(result))
                    {
                        reply = Read(response);
                    }
                    done.Set();
                });

                Assert.True(done.WaitOne(10000));
                // The empty last field shows no Accept-Encoding header was sent.
                Assert.Equal("/servlet/AppIcon|{\"ID\":\"A1\"}|servlet:secret|", reply);
            }
        }

        [Fact]
        public void AnErrorReplyComesToTheResponseCallback()
        {
            using (Server server = new Server(context => Reply(context, 500, Encoding.UTF8.GetBytes("error"))))
            {
                HttpStatusCode status = 0;
                ManualResetEvent done = new ManualResetEvent(false);
                // With true as the last argument, the callback receives the HttpWebResponse
                // itself. A 500 is expected to arrive there, not as an exception.
                new WebRequestHelper(server.Url, "servlet", "secret").Servlet("{}", "AppInfoList", response =>
                {
                    status = response.StatusCode;
                    response.Close();
                    done.Set();
                }, true);

                Assert.True(done.WaitOne(10000));
                Assert.Equal(HttpStatusCode.InternalServerError, status);
            }
        }

        [Fact]
        public void ARequestNoServerTakesFailsAtOnce()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            bool failed = false;
            bool answered = false;
            // The probe's port has no listener, so the connection is refused.
            WebRequestHelper webReq = new WebRequestHelper("http://127.0.0.1:" + port + "/servlet/", "servlet", "secret");
            webReq.OnRequestFailedEvent += (sender, e) => failed = true;

            webReq.Servlet("{}", "LogMemberAction", (IAsyncResult result) => answered = true, true);

            // Both flags are checked without waiting, so the failure event must be raised before
            // Servlet returns, and the callback must never be called.
            Assert.True(failed);
            Assert.False(answered);
        }

        [Fact]
        public void AnAbortedDownloadEndsWithTheAbort()
        {
            ManualResetEvent hold = new ManualResetEvent(false);
            // The handler holds the request open, so it is still pending when AbortDownloading
            // runs.
            using (Server server = new Server(context => hold.WaitOne(10000)))
            {
                Exception error = null;
                ManualResetEvent done = new ManualResetEvent(false);
                WebRequestHelper webReq = new WebRequestHelper(server.Url, "servlet", "secret");
                webReq.Servlet("{}", "AppManagerBinary", result =>
                {
                    try
                    {
                        ((WebRequestState)result.AsyncState).request.EndGetResponse(result);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                webReq.AbortDownloading();

                Assert.True(done.WaitOne(10000));
                // The server thread is released only after the callback has reported.
                hold.Set();
                // The aborted request is expected to end in a WebException with status
                // RequestCanceled.
                Assert.Equal(WebExceptionStatus.RequestCanceled, Assert.IsType<WebException>(error).Status);
            }
        }
    }
}
