using System;
using System.IO;
using System.Net;

namespace APPManager.Download
{
    /// <summary>
    /// The state of one servlet request, handed to the caller's callback as IAsyncResult.AsyncState: the
    /// request and its response, the byte counts and start of the transfer, and the two callbacks that the
    /// reader of a download reports to (status line and size, then progress).
    /// </summary>
    public class WebRequestState
    {
        public delegate void ResponseInfoDelegate(string statusDescription, string contentLength);

        public delegate void ProgressDelegate(long bytesRead, double percent, double kbps);

        public WebRequest request;
        public HttpWebResponse response;
        public Stream streamResponse;
        public long totalBytes;
        public long bytesRead;
        public DateTime transferStart;
        public ResponseInfoDelegate respInfoCB;
        public ProgressDelegate progCB;
    }
}
