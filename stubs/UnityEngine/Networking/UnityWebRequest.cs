// Stand-in for the Unity engine: UnityWebRequest, real HTTP through HttpClient on a background task.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>How the request ended (Unity's UnityWebRequest.Result).</summary>
        private enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        /// <summary>
        /// Each request's worker task sends through this one client.
        /// </summary>
        private static readonly HttpClient sClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>Headers that HttpClient takes on the body rather than on the request.</summary>
        private static readonly HashSet<string> sContentHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Allow", "Content-Disposition", "Content-Encoding", "Content-Language", "Content-Location",
            "Content-MD5", "Content-Range", "Content-Type", "Expires", "Last-Modified"
        };

        private readonly string mUrl;
        private readonly string mMethod;
        private readonly Dictionary<string, string> mRequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private UnityWebRequestAsyncOperation mOperation;
        private CancellationTokenSource mCancel;
        /// <summary>
        /// Unity exposes this as the public result property, and its enum also has
        /// DataProcessingError. Here it stays private and is read only through isNetworkError and
        /// isHttpError.
        /// </summary>
        private Result mResult = Result.InProgress;
        private volatile bool mDone;

        public UnityWebRequest(string url, string method)
        {
            mUrl = url;
            mMethod = method;
        }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        /// <summary>Flips to true, from the worker task, once the outcome below is all set.</summary>
        public bool isDone
        {
            get { return mDone; }
        }

        /// <summary>No answer: the URL was malformed, the host could not be reached, or the request was aborted.</summary>
        public bool isNetworkError
        {
            get { return mResult == Result.ConnectionError; }
        }

        /// <summary>An answer with a status code of 400 or more.</summary>
        public bool isHttpError
        {
            get { return mResult == Result.ProtocolError; }
        }

        /// <summary>The HTTP status code; 0 until an answer has come.</summary>
        public long responseCode { get; private set; }

        /// <summary>Null on success, else what went wrong (for HTTP errors "HTTP/1.1 404 Not Found").</summary>
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }
            if (value == null)
            {
                throw new ArgumentException("Cannot set a Request header with a null value");
            }
            mRequestHeaders[name] = value;
        }

        /// <summary>Starts the request on a background task; a request is sent only once.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (mOperation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be called again");
            }
            mOperation = new UnityWebRequestAsyncOperation(this);
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception exception) when (exception is UriFormatException || exception is ArgumentException)
            {
                error = "Malformed URL";
                mResult = Result.ConnectionError;
                mDone = true;
                return mOperation;
            }
            mCancel = new CancellationTokenSource();
            DownloadHandler download = downloadHandler;
            CancellationToken token = mCancel.Token;
            // The request starts on the thread pool right away. The worker task later sets
            // responseCode, error, the result and isDone, and it feeds the download handler from
            // that thread.
            Task.Run(() => Run(message, download, token));
            return mOperation;
        }

        /// <summary>Aborts the request if it is still running.</summary>
        public void Dispose()
        {
            if (mCancel != null && !mDone)
            {
                mCancel.Cancel();
            }
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(mMethod), new Uri(mUrl, UriKind.Absolute));
            if (uploadHandler != null || mRequestHeaders.Keys.Any(sContentHeaders.Contains))
            {
                byte[] body = uploadHandler != null && uploadHandler.data != null ? uploadHandler.data : new byte[0];
                message.Content = new ByteArrayContent(body);
                if (uploadHandler != null && !mRequestHeaders.ContainsKey("Content-Type"))
                {
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                }
            }
            foreach (KeyValuePair<string, string> header in mRequestHeaders)
            {
                if (sContentHeaders.Contains(header.Key))
                {
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                else if (!header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private async Task Run(HttpRequestMessage iMessage, DownloadHandler iDownload, CancellationToken iToken)
        {
            try
            {
                using (HttpResponseMessage response = await sClient.SendAsync(iMessage, iToken).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(iToken).ConfigureAwait(false);
                    responseCode = (long)response.StatusCode;
                    if (iDownload != null)
                    {
                        MediaTypeHeaderValue type = response.Content.Headers.ContentType;
                        iDownload.Receive(body, type != null ? type.CharSet : null);
                    }
                    if (responseCode >= 400)
                    {
                        error = "HTTP/" + response.Version.ToString(2) + " " + responseCode + " " + response.ReasonPhrase;
                        mResult = Result.ProtocolError;
                    }
                    else
                    {
                        mResult = Result.Success;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                error = "Request aborted";
                mResult = Result.ConnectionError;
            }
            catch (HttpRequestException exception)
            {
                error = NetworkErrorText(exception);
                mResult = Result.ConnectionError;
            }
            catch (Exception exception)
            {
                error = exception.Message;
                mResult = Result.ConnectionError;
            }
            finally
            {
                iMessage.Dispose();
                mDone = true;
            }
        }

        private static string NetworkErrorText(HttpRequestException iException)
        {
            switch (iException.HttpRequestError)
            {
                case HttpRequestError.NameResolutionError:
                    return "Cannot resolve destination host";
                case HttpRequestError.ConnectionError:
                    return "Cannot connect to destination host";
                case HttpRequestError.SecureConnectionError:
                    return "Unable to complete SSL connection";
                default:
                    return "Unknown Error";
            }
        }
    }

    /// <summary>What SendWebRequest gives back: done when its request is.</summary>
    public sealed class UnityWebRequestAsyncOperation
    {
        private readonly UnityWebRequest mRequest;

        /// <summary>
        /// In Unity this type derives from AsyncOperation, so it can be yielded in a coroutine and
        /// it has progress, a completed event and webRequest. This stub gives only isDone, which
        /// has to be polled.
        /// </summary>
        internal UnityWebRequestAsyncOperation(UnityWebRequest iRequest)
        {
            mRequest = iRequest;
        }

        public bool isDone
        {
            get { return mRequest.isDone; }
        }
    }
}
