/*
 * Fetches the current UTC time from an HTTP server's Date response header, driven by repeated
 * Update calls. While no time has been received, each Update starts a request if none is pending,
 * or aborts the pending one once it is older than mTimeout so that the next call starts a fresh
 * one. The async callback parses the header, stores it as networkUTC together with the local UTC
 * clock at that moment, and sets timeRecived, after which Update does nothing.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;
 
namespace Assets.Scripts.Network
{
    public class NetworkTime
    {
        public bool timeRecived { get; private set; }
        public DateTime networkUTC { get; private set; }
        /// <summary>
        /// Taken immediately after parsing, so it pairs with networkUTC and their difference gives
        /// the offset between server and device clocks.
        /// </summary>
        public DateTime localUTC { get; private set; }

        private HttpWebRequest mPendingRequest = null;
        private DateTimeOffset mRequestStartTimeStamp;
        private TimeSpan mTimeout = TimeSpan.FromSeconds(5);

        public NetworkTime()
        {
        }

        public void Update()
        {
            if (timeRecived)
            {
                return;
            }

            if (mPendingRequest == null)
            {
                StartTimeRequest();
            }
            else if (DateTimeOffset.UtcNow - mRequestStartTimeStamp > mTimeout)
            {
                mPendingRequest.Abort();
                mPendingRequest = null;
            }
        }

        void StartTimeRequest()
        {
            // The server URL can be overridden through an environment variable; otherwise a fixed
            // default site is queried.
            mPendingRequest = WebRequest.Create(Environment.GetEnvironmentVariable("ZR_TIME_SERVER_URL") ?? "http://www.microsoft.com/") as HttpWebRequest;
            mPendingRequest.Timeout = 1000;
            mPendingRequest.BeginGetResponse(new AsyncCallback(ReciveTimeRequestResult), mPendingRequest);
            // Set after BeginGetResponse, so the 5-second mTimeout that Update checks counts from
            // when the request was issued.
            mRequestStartTimeStamp = DateTimeOffset.UtcNow;
        }

        void ReciveTimeRequestResult(IAsyncResult iAsyncResult)
        {
            HttpWebRequest request = iAsyncResult.AsyncState as HttpWebRequest;
            string answer;
            try
            {
                using (HttpWebResponse response = request.EndGetResponse(iAsyncResult) as HttpWebResponse)
                {
                    answer = response.Headers["date"];
                }
            }
            catch (WebException)
            {
                // A failed or aborted request: Update aborts it once mTimeout has passed and starts
                // a new one.
                return;
            }
            // The Date header uses English day and month abbreviations, so it is parsed with the
            // invariant culture and kept as UTC.
            networkUTC = DateTime.ParseExact(answer, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            localUTC = DateTime.UtcNow;
            timeRecived = true;
            // Only this request is forgotten; a newer one that Update started meanwhile is kept.
            Interlocked.CompareExchange(ref mPendingRequest, null, request);
        }
    }
}
