/*
 * Extension methods that classify ProxyClientDetails: local when the tag name equals one of two
 * fixed tags, client app when the type is HttpClient or NativeClient.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    public static class ProxyClientDetailsExtensions
    {
        public const string LocalAudioServerTag = "LocalAudioServer1";
        public const string LocalFrontPanelTag = "LocalFrontPanel1";

        public static bool IsLocalComponent(this ProxyClientDetails details)
        {
            // Matching is exact and case-sensitive.
            return Equals(details.TagName, LocalAudioServerTag) || Equals(details.TagName, LocalFrontPanelTag);
        }

        public static bool IsClientApp(this ProxyClientDetails details)
        {
            return details.Type == ComponentType.HttpClient || details.Type == ComponentType.NativeClient;
        }
    }
}
