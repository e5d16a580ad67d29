// Stand-in for the InternetReachabilityVerifier plug-in: verifies the internet by an HTTP GET to a URL from a setting.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Checks reachability with an HTTP GET to ZR_REACHABILITY_URL (default: a public connectivity
/// check) on a background task; any 2xx answer means NetVerified. Status changes are raised from
/// Update, on the main thread. After a failure the check is repeated every RetrySeconds; once
/// verified, the status stays.
/// </summary>
public class InternetReachabilityVerifier : MonoBehaviour
{
    private const string UrlVariable = "ZR_REACHABILITY_URL";
    private const string DefaultUrl = "http://clients3.google.com/generate_204";
    private const float RetrySeconds = 10f;

    public enum Status
    {
        /// <summary>Not checked yet.</summary>
        Offline,
        /// <summary>A check is in flight.</summary>
        PendingVerification,
        /// <summary>The last check got no answer or an error status.</summary>
        Error,
        NetVerified
    }

    public delegate void StatusChangedDelegate(Status iStatus);

    /// <summary>
    /// Called with the new status on every change.
    /// </summary>
    public event StatusChangedDelegate statusChangedDelegate;

    public Status status { get; private set; }

    private static readonly HttpClient sHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    private Task<bool> mCheck;
    private float mNextCheckTime;

    private void Update()
    {
        if (mCheck == null)
        {
            if (status != Status.NetVerified && Time.realtimeSinceStartup >= mNextCheckTime)
            {
                mCheck = Task.Run(() => Check(Environment.GetEnvironmentVariable(UrlVariable) ?? DefaultUrl));
                SetStatus(Status.PendingVerification);
            }
            return;
        }

        if (!mCheck.IsCompleted)
        {
            return;
        }

        bool verified = mCheck.Result;
        mCheck = null;
        mNextCheckTime = Time.realtimeSinceStartup + RetrySeconds;
        SetStatus(verified ? Status.NetVerified : Status.Error);
    }

    private static async Task<bool> Check(string iUrl)
    {
        try
        {
            using (HttpResponseMessage response = await sHttpClient.GetAsync(iUrl))
            {
                return response.IsSuccessStatusCode;
            }
        }
        catch (Exception)
        {
            // No answer, a bad URL or a timeout: not verified.
            return false;
        }
    }

    private void SetStatus(Status iStatus)
    {
        if (status == iStatus)
        {
            return;
        }

        status = iStatus;
        if (statusChangedDelegate != null)
        {
            statusChangedDelegate(iStatus);
        }
    }
}
