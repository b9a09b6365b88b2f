/*
 * Fetches an application's icon from the server and keeps it in memory as PNG bytes, reporting the
 * outcome through two events. Download serialises the app id and review flag to JSON and hands
 * them to WebRequestHelper.Servlet under "AppIcon", with AppImageFinishWebRequest as the
 * completion callback. Failures that the helper reports are forwarded as OnFailedEvent. On an OK
 * response the callback decodes the image, re-encodes it into ImageMemStream and raises
 * OnCompletedEvent, so subscribers should read ImageMemStream only after that event.
 */
using System.Diagnostics;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Resources;
using System.IO.Compression;
using I4Framework.Serializable;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace APPManager.Download
{
    class AppImage
    {
        /// <summary>
        /// Set only on success. After Image.Save the stream position sits at its end, so readers
        /// must rewind it or use ToArray.
        /// </summary>
        public MemoryStream ImageMemStream = null;

        public WebRequestHelper webReq = null;

        //宣告自訂的事件
        public delegate void DownloadCompletedDelegate(object sender,EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;

        public delegate void DownloadFailedDelegate(object sender,EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;
        private String AppId = "";
        
        public void Download(String AppId,Boolean isReview)
        {
            this.AppId = AppId;
            try
            {
                webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                webReq.appid = AppId;
                Dictionary<String, Object> para = new Dictionary<String, Object>();
                para["ID"] = AppId;
                para["RV"] = isReview;
                String jsonString = JsonConvert.SerializeObject(para);
                // Subscribed before the request is issued so that the helper's failure
                // notification is relayed as OnFailedEvent.
                webReq.OnRequestFailedEvent += new WebRequestHelper.RequestFailedDelegate(webReq_OnRequestFailedEvent);
                webReq.Servlet(jsonString, "AppIcon", AppImageFinishWebRequest);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // Errors while building or sending the request are reported with EXCEPTION status
                // and carry the exception object itself.
                OnFailedEvent(this, new I4EventArgs(Define.Status.EXCEPTION, ex));
            }
        }

        private void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            try
            {
                // Wraps the text of the helper's EventArgs in an EXCEPTION-status I4EventArgs. An
                // exception thrown by a subscriber is logged and not rethrown.
                OnFailedEvent(this, new I4EventArgs(Define.Status.EXCEPTION, e.ToString()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Completion callback. AsyncState must be the WebRequestState whose request started the
        /// call. Transport errors raised by EndGetResponse end up in the catch below.
        /// </summary>
        private void AppImageFinishWebRequest(IAsyncResult result)
        {            
            try
            {
                // 請求回應
                using (HttpWebResponse response = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Get the stream containing content returned by the server.
                        using (Stream dataStream = response.GetResponseStream())
                        {
                            // Accepts any format that GDI+ can decode. Saving as PNG gives
                            // consumers a single, fixed format.
                            Image image = Bitmap.FromStream(dataStream);

                            ImageMemStream = new MemoryStream();
                            image.Save(ImageMemStream, System.Drawing.Imaging.ImageFormat.Png);

                            // Raised with null EventArgs, once the PNG is fully in ImageMemStream.
                            OnCompletedEvent(this, null);

                            // Close the stream object.
                            dataStream.Close();
                            // Release the HttpWebResponse.
                            response.Close();
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { response.ToString() });
                        // A non-OK status that did not throw is reported with the response's
                        // ToString text.
                        OnFailedEvent(this, new I4EventArgs(Define.Status.EXCEPTION, response.ToString()));

                        response.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
                OnFailedEvent(this, new I4EventArgs(Define.Status.EXCEPTION, ex));
            }
        }

    }

}
