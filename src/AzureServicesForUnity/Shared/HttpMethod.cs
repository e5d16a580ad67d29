/*
 * Lists six HTTP verbs as enum values, including Merge alongside the common ones.
 */
namespace AzureServicesForUnity.Shared
{
    public enum HttpMethod
    {
        Post, Get, Patch, Delete, Put, Merge
    }
}
