/*
 * Enumerates six outcomes a callback can report, from success to local exception.
 */
namespace AzureServicesForUnity.Shared
{
    public enum CallBackResult
    {
        Success,
        Failure,
        DeserializationFailure,
        NotFound,
        LocalException,
        ResourceExists
    }
}
