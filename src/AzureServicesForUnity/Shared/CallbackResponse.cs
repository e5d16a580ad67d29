/*
 * Carries the outcome of a web API call: a status, an exception, and in the generic form a typed
 * result and the raw response text.
 */
using System;

namespace AzureServicesForUnity.Shared
{
    public class CallbackResponse
    {
        public CallbackResponse()
        {
        }

        public CallBackResult Status { get; set; }
        public Exception Exception { get; set; }
    }

    public class CallbackResponse<V> : CallbackResponse
    {
        public CallbackResponse()
        {
        }

        public V Result { get; set; }

        /// <summary>
        /// EventServerClient parses the reply from this raw text.
        /// </summary>
        public string downloadText;
    }
}
