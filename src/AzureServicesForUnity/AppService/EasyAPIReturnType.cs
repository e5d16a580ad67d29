/*
 * Enumerates two return kinds: a single result or multiple results.
 */
namespace AzureServicesForUnity.AppService
{
    public enum EasyAPIReturnType
    {
        SingleResult,
        MultipleResults
    }
}
