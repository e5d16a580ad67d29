using System.Text;
using UnityEngine.Networking;

namespace AzureServicesForUnity.AppService
{
    public static class AppServiceUtilities
    {
        /// <summary>
        /// Builds a JSON request with the Mobile Apps version header. The auth header is added only
        /// for a non-empty token, with whitespace trimmed.
        /// </summary>
        public static UnityWebRequest BuildAppServiceWebRequest(string url, string method, string json, string authenticationToken)
        {
            UnityWebRequest request = new UnityWebRequest(url, method);

            request.SetRequestHeader(Shared.Globals.Accept, Shared.Globals.ApplicationJson);
            request.SetRequestHeader(Shared.Globals.Content_Type, Shared.Globals.ApplicationJson);
            request.SetRequestHeader(Constants.ZumoString, Constants.ZumoVersion);

            if (!string.IsNullOrEmpty(authenticationToken))
            {
                request.SetRequestHeader(Constants.ZumoAuth, authenticationToken.Trim());
            }

            // The response is always buffered. A body is attached only when the JSON is not empty,
            // so GET and DELETE calls can pass null.
            request.downloadHandler = new DownloadHandlerBuffer();
            if (!string.IsNullOrEmpty(json))
            {
                var jsonToSend = Encoding.UTF8.GetBytes(json);
                var uploadHandler = new UploadHandlerRaw(jsonToSend);
                uploadHandler.contentType = Shared.Globals.ApplicationJson;
                request.uploadHandler = uploadHandler;
            }

            return request;
        }
    }

    #region Base Object of AppService
    /// <summary>
    /// AppServiceObjectBase is a class representing 'Table' object in App Service.
    /// A 'Table' object must have 'id'.
    /// It is the base class for any class you want to process by routing AzureMoblieAppClient.
    /// </summary>
    [System.Serializable]
    public abstract class AppServiceObjectBase
    {
        /// <summary>
        /// The ID of the item. If null on an insert, the MobileServiceTable.InsertAsync(item) method usually sets it to an auto-generated value. On other operations, if this value is null, the operation fails.
        /// </summary>
        public string id;
    }
    #endregion

    public static class Constants
    {
        public static readonly string ZumoString = "ZUMO-API-VERSION";
        public static readonly string ZumoVersion = "2.0.0";
        public static readonly string ZumoAuth = "X-ZUMO-AUTH";
    }
}
