namespace AzureServicesForUnity.Shared
{
    /// <summary>
    /// Header names and values shared by the App Service requests.
    /// </summary>
    public static class Globals
    {
        public static readonly string Accept = "Accept";
        public static readonly string Content_Type = "Content-Type";
        public static readonly string ApplicationJson = "application/json";
    }
}
