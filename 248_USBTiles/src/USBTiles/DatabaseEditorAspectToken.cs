/*
 * Declares a two-method contract: one method takes a PrepareEventArgs, the other a display-string
 * generator, RealValueEventArgs and a bool.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public interface DatabaseEditorAspectToken
    {
        void ViewXmlFile(PrepareEventArgs queryID);
        void BatchBuildResource(ValueDisplayStringGenerator queryID, RealValueEventArgs activeFont, bool sessionCache);
    }
}
