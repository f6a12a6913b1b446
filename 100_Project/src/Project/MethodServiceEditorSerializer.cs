using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class MethodServiceEditorSerializer : XmlFileLoaderEditorSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MethodServiceEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The proxy details.
        /// </param>
        internal MethodServiceEditorSerializer(ProxyClientDetails parentUri)
        {
            ProxyDetails = parentUri;
        }

        /// <summary>
        /// Check if this item is to be replaced.
        /// </summary>
        /// <param name="parentUri">The item to check.</param>
        /// <param name="cancelAvailable">The string to check.</param>
        /// <returns>true/false.</returns>
        protected override bool ReplaceBuilder(BinaryProjectItemData parentUri, string cancelAvailable)
        {
            // Both parts must match exactly and with case. Here the tag must equal the proxy's
            // TagName, unlike the substring match that DomainTableEditorSerializer uses.
            return parentUri.ItemName == cancelAvailable && parentUri.ClientTagName == ProxyDetails.TagName;
        }
    }
}
