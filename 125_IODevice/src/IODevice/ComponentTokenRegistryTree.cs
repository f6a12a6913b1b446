/*
 * Component builders create a line site through the abstract Build and then adjust it from the
 * attribute objects passed in alongside. UnregisterEditor is the entry point: it builds first,
 * then InsertPane applies a read-only flag and an LED colour. Subclasses of
 * ConditionDictionaryRegistryTree are exported through MEF under the base builder type.
 */
using System.Linq;
using System.ComponentModel;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    public abstract class ComponentTokenRegistryTree
    {
        protected abstract LineSiteRegistryTree Build(RegistryDictionaryRegistryTree context, object[] behaviours);

        internal LineSiteRegistryTree UnregisterEditor(RegistryDictionaryRegistryTree urlList, object[] cancelInitialized)
        {
            var w = Build(urlList, cancelInitialized);

            return InsertPane(w, cancelInitialized);
        }

        static LineSiteRegistryTree InsertPane(LineSiteRegistryTree urlList, object[] cancelInitialized)
        {
            // Only the first ReadOnlyAttribute counts, and one whose IsReadOnly is false leaves
            // the site unchanged.
            var isReadOnly = cancelInitialized.OfType<ReadOnlyAttribute>().FirstOrDefault();
            if (isReadOnly != null && isReadOnly.IsReadOnly)
               urlList.CloseEditorAndTestStream(isReadOnly, true);

		var ledColourType
                = cancelInitialized.OfType<IODevice.StoreLoaderRegistryTree>().
			FirstOrDefault();
            if (ledColourType != null)
                urlList.Colour = ledColourType.LedColour;

            return urlList;

        }
    }


    [System.ComponentModel.Composition.InheritedExport(typeof(ComponentTokenRegistryTree))]
    public abstract class ConditionDictionaryRegistryTree : ComponentTokenRegistryTree
    {
    }

}
