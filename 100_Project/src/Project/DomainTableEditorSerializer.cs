using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class DomainTableEditorSerializer : XmlFileLoaderEditorSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainTableEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The proxy details to use.
        /// </param>
        internal DomainTableEditorSerializer(ProxyClientDetails parentUri)
        {
            ProxyDetails = parentUri;
        }

        /// <summary>
        /// Evaluates if this item is to be replaced.
        /// </summary>
        /// <param name="parentUri">The item to evaluate.</param>
        /// <param name="cancelAvailable">The name to evaluate.</param>
        /// <returns>True false.</returns>
        protected override bool ReplaceBuilder(BinaryProjectItemData parentUri, string cancelAvailable)
        {
            // Items with no client tag never match. The guard also keeps Contains from being
            // called on null.
            if (parentUri.ClientTagName != null)
            {
                // This is a substring test on the proxy type's name. For example, a tag that has
                // the type name inside it, followed by an index, matches any index. The static
                // Equals also accepts null names.
                return Equals(parentUri.ItemName, cancelAvailable) && parentUri.ClientTagName.Contains(this.ProxyDetails.Type.ToString());
            }
            return false;
        }
    }
}
