/*
 * Fetches a per-product table of star remapping entries from a web endpoint on a thread-pool
 * thread and publishes it in the static StarInfo dictionary. DownloadStarInfo posts the ini key,
 * wraps the reply as {data: ...} and deserializes it into StarItem entries keyed by old_value.
 * Readers see an empty dictionary until a download finishes. A failed download replaces the table
 * with an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Threading;

namespace DrFone.OnlineRating
{
    internal class RatingSwitchHelper
    {
        /// <summary>
        /// Each finished download replaces the whole dictionary instead of editing it in place, so
        /// a reader holds either the old table or the new one.
        /// </summary>
        public static Dictionary<int, StarItem> StarInfo = new Dictionary<int, StarItem>();
        private bool isDownloading;
        private static RatingSwitchHelper switcher;
        private string postUrl = "http://rating-switch.example/new-updating/get";
        public static RatingSwitchHelper Instance
        {
            get
            {
                if (switcher == null)
                {
                    switcher = new RatingSwitchHelper();
                }
                return switcher;
            }

        }

        public void Start()
        {
            // Skips the request while one is in flight. The flag is cleared once the download
            // ends, so a later Start can fetch again.
            if (isDownloading)
            {
                return;
            }
            isDownloading = true;
            ThreadPool.QueueUserWorkItem(DownloadStarInfo);
        }

        private void DownloadStarInfo(object o)
        {
            Dictionary<int, StarItem> starInfo = new Dictionary<int, StarItem>();
            ResponseData data = new ResponseData();

            try
            {
                Trace.WriteLine("<RatingSwitchHelper> begin get.");
                // The key is sent unencoded as form data, for example name=Default.
                string param = "name=" + RatingConfig.RatingIniFileKey;
                string json = PostJson(postUrl, param);
                StringBuilder newJson = new StringBuilder();
                // The reply is wrapped in an object so it fits ResponseData. A deserialization
                // failure leaves data as an empty ResponseData, which gives an empty table.
                newJson.Append("{data:");
                newJson.Append(json);
                newJson.Append("}");
                data = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseData>(newJson.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine("<RatingSwitchHelper> error: " + ex.Message);
            }
            isDownloading = false;

            if (data != null && data.data != null)
            {
                foreach (var t in data.data)
                {
                    // The first entry for a given old_value wins; later duplicates are dropped.
                    if (!starInfo.ContainsKey(t.old_value))
                    {
                        starInfo.Add(t.old_value, t);
                    }
                }
            }
            StarInfo = starInfo;
            Trace.WriteLine("<RatingSwitchHelper> end get.");
        }

        private string PostJson(string url, string param)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
                // Timeout in milliseconds, 20 seconds.
                request.Timeout = 20000;
                byte[] postBytes = Encoding.UTF8.GetBytes(param);
                request.ContentLength = postBytes.Length;
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(postBytes, 0, postBytes.Length);
                requestStream.Close();

               var response = (HttpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(responseStream);
                string jsonStr = reader.ReadToEnd();
                reader.Close();
                responseStream.Close();
                response.Close();
                return jsonStr;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("<OnlineRatingSwitchHelper> getjson error: " + ex.Message);
            }

            // Any request or read failure returns an empty string instead of throwing.
            return string.Empty;
        }

        class ResponseData
        {
            /// <summary>
            /// The lower-case name matches the data key that DownloadStarInfo adds around the
            /// reply.
            /// </summary>
            public StarItem[] data { set; get; }
        }
    }
}
