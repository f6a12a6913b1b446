/*
 * Passes text, position values and StringAlignment settings to propStoreMap.Bitmap.TestMethod,
 * then calls propStoreMap.CloneServer; every path through the three drawing methods ends with
 * exactly one CloneServer call. OrderAssistant places firstData centred and can call DeleteToolbox
 * first. SelectDeployment either places uriList centred or, when AttachForm is false, hands over
 * to ReplaceTemplate, which places two strings bottom-aligned at the left and the right.
 * ActivityLoaderStubLoader holds only byte constants.
 */
using SystemMath = System.Math;
using SystemRect = System.Drawing.Rectangle;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

using System;
using System.Drawing;
using System.Timers;

namespace USBTiles.Live
{
    public class BookmarkFactoryStubLoader : ConditionSerializerStubLoader
    {
        public BookmarkFactoryStubLoader(PartitionEventArgsStubLoader urlList, string cancelInitialized, AssignerRegularity parentVersion,
            int childUrl, int userDataID, int categoryID, AddinTokenStubLoader keywordsCount) : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID, keywordsCount) { }

        protected override void OrderAssistant()
        {
            // outputMap decides whether DeleteToolbox runs and is also the last argument of
            // TestMethod below, so the two always agree.
            if (outputMap)
            {
                propStoreMap.Bitmap.DeleteToolbox(FormAttributeStubLoader.queryCache, lockPosition, containerLength);
            }

            propStoreMap.Bitmap.TestMethod(
                firstData,
                lockPosition, containerLength,
                categoryList, parentSession, PathContextStubLoader.TextFileStubLoader.Large, true,
                StringAlignment.Center, StringAlignment.Center,
                true, false, outputMap);

            propStoreMap.CloneServer();
        }

        #region Label Change

        /// <summary>
        /// In Quick mode both strings come from activeFont, which then needs at least two elements,
        /// and no shift is applied; otherwise the left string is dataHeader followed directly by
        /// reasonMap, the right string is previousData, and the shift is 8.
        /// </summary>
        protected void ReplaceTemplate()
        {
            bool   fill = valuesMap == PathLabelLcd.Quick;
            string left = fill ? activeFont[0] : string.Format("{0}{1}", dataHeader, reasonMap);
            string rivr = fill ? activeFont[1] : previousData;
            int    down = fill ? 0 : 8;

            propStoreMap.Bitmap.TestMethod(
                left,
                optionsToken,
                currentLine,
                optionsMap + down,
                nodeID, PathContextStubLoader.TextFileStubLoader.Small, false,
                StringAlignment.Near, StringAlignment.Far,
                true, AttachForm, false);

            // The shift works in opposite directions: with optionsMap 40 and down 8, the left call
            // gets 48 while this call gets 32, and its second argument becomes firstPath + 8.
            propStoreMap.Bitmap.TestMethod(
                rivr,
                firstPath + down,
                currentLine,
                optionsMap - down,
                nodeID, PathContextStubLoader.TextFileStubLoader.Small, false,
                StringAlignment.Far, StringAlignment.Far,
                true, AttachForm, false);

            propStoreMap.CloneServer();
        }

        protected override void SelectDeployment()
        {
            // ReplaceTemplate makes its own CloneServer call, so returning here avoids a second
            // one.
            if (!AttachForm)
            {
                ReplaceTemplate();
                return;
            }

            // AttachForm is always true at this point, so active only shows whether uriList is
            // non-empty, and uriList must not be null. For exactly "Fader" (case-sensitive) the
            // text is blanked, but active stays true because it was computed from the original
            // string.
            bool    active = AttachForm && uriList.Length > 0;
            string  tag    = !uriList.Equals("Fader")  ? uriList : string.Empty;

            propStoreMap.Bitmap.TestMethod(
                tag,
                cancelHandle, nameHandle, currentMessage, timerCount, PathContextStubLoader.TextFileStubLoader.Medium, 
                true, StringAlignment.Center, StringAlignment.Center, true, active, false);

            propStoreMap.CloneServer();
        }

        #endregion

    }

    class ActivityLoaderStubLoader
    {
        #region Shared Controls

        public const byte urlList = 20;

        #endregion

        #region Checkbox Logic

        public const byte cancelInitialized = 23;

        public const byte parentVersion = 37;

        public const byte childUrl = 24;

        public const byte userDataID = 25;
        public const byte categoryID = 26;

        public const byte keywordsCount = 39;

        public const byte queryCache = 40;

        public const byte containerCollection = 41;

        public const byte categoryEnabled = 45;

        #endregion

    }

}
