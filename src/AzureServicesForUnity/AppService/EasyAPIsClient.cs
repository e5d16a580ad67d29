using System;
using System.Collections.Generic;
using AzureServicesForUnity.Shared;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace AzureServicesForUnity.AppService
{
    /// <summary>
    /// Calls the App Service's custom APIs under Url. Answers are checked in Update, so every
    /// callback runs on the main thread and never inside the call that sent the request.
    /// </summary>
    public class EasyAPIsClient : MonoBehaviour
    {
        /// <summary>
        /// The client added last.
        /// </summary>
        public static EasyAPIsClient Instance { get; private set; }

        /// <summary>
        /// Base address; an API path is appended to it.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Calls in flight: each is checked every Update and completed once its answer is in.
        /// </summary>
        private readonly List<PendingCall> pendingCalls = new List<PendingCall>();

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            // A finished call is taken out before its callback runs, so the callback may send the
            // next call.
            for (int i = 0; i < pendingCalls.Count;)
            {
                PendingCall call = pendingCalls[i];
                if (!call.isDone())
                {
                    i++;
                    continue;
                }

                pendingCalls.RemoveAt(i);
                call.complete();
            }
        }

        /// <summary>
        /// Sends body as JSON to the API at path; the callback gets the answer as a one-element
        /// array in Result and its text in downloadText.
        /// </summary>
        public void CallAPISingle<TResult, TBody>(string path, HttpMethod method, Action<CallbackResponse<TResult[]>> onCompleted, TBody body)
        {
            UnityWebRequest request;
            try
            {
                string json = body == null ? null : JsonConvert.SerializeObject(body);
                request = AppServiceUtilities.BuildAppServiceWebRequest(GetApiUrl(path), method.ToString().ToUpperInvariant(), json, null);
                request.SendWebRequest();
            }
            catch (Exception exception)
            {
                // Reported on the next Update like any other answer.
                CallbackResponse<TResult[]> response = new CallbackResponse<TResult[]> { Status = CallBackResult.LocalException, Exception = exception };
                pendingCalls.Add(new PendingCall(() => true, () => onCompleted(response)));
                return;
            }

            pendingCalls.Add(new PendingCall(() => request.isDone, () =>
            {
                CallbackResponse<TResult[]> response = BuildResponse<TResult>(request);
                request.Dispose();
                onCompleted(response);
            }));
        }

        private string GetApiUrl(string path)
        {
            return Url.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        /// <summary>
        /// A network or HTTP error gives Failure (NotFound for 404) with the error in Exception; an
        /// answer that is not a TResult gives DeserializationFailure.
        /// </summary>
        private static CallbackResponse<TResult[]> BuildResponse<TResult>(UnityWebRequest request)
        {
            CallbackResponse<TResult[]> response = new CallbackResponse<TResult[]>();
            response.downloadText = request.downloadHandler.text;

            if (request.isNetworkError || request.isHttpError)
            {
                response.Status = request.responseCode == 404 ? CallBackResult.NotFound : CallBackResult.Failure;
                response.Exception = new Exception(string.IsNullOrEmpty(response.downloadText) ? request.error : request.error + ": " + response.downloadText);
                return response;
            }

            try
            {
                response.Result = new TResult[] { JsonConvert.DeserializeObject<TResult>(response.downloadText) };
                response.Status = CallBackResult.Success;
            }
            catch (JsonException exception)
            {
                response.Status = CallBackResult.DeserializationFailure;
                response.Exception = exception;
            }
            return response;
        }

        private class PendingCall
        {
            public readonly Func<bool> isDone;
            public readonly Action complete;

            public PendingCall(Func<bool> isDone, Action complete)
            {
                this.isDone = isDone;
                this.complete = complete;
            }
        }
    }
}
