/*
 * Reports a user's action on an app to the server without blocking the caller: a new thread packs
 * user, app id, version, REG and action into a JSON object and sends it through WebRequestHelper's
 * Servlet call under the name LogMemberAction.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading;
using System;

namespace APPManager.Download
{
    class LogMemberAction
    {

        public void LogAction(String user, String appId, String appVersion, String reg, String action)
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                WebRequestHelper webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                webReq.appid = appId;
                Dictionary<string, Object> requestParam = new Dictionary<string, Object>();
                requestParam["USER"] = user;
                requestParam["ID"] = appId;
                requestParam["VER"] = appVersion;
                requestParam["REG"] = reg;
                requestParam["STA"] = action;
                String JParam = JsonConvert.SerializeObject(requestParam);
                webReq.Servlet(JParam, "LogMemberAction", LogFinishWebRequest, true);
            }));
            // The thread runs as a single-threaded apartment, and LogAction returns at once,
            // giving the caller no result or error.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Empty callback, so the server's reply is ignored.
        /// </summary>
        private void LogFinishWebRequest(IAsyncResult result)
        {
        }



    }
}
