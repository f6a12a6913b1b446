/*
 * Real-valued function that works like ComponentEditorRegistryTree but, after an input is
 * processed, passes the clamped result to the function of an optional linked partner through
 * ProcessForm. The constructor always passes NaN for both thresholds, so with default inversion it
 * draws shared settings from the cache.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class OutlineLoaderRegistryTree : ComponentEditorRegistryTree, ServerEditorRegistryTree
    {
        #region Data Members
        /// <summary>
        /// Null means no partner; LinkedPartner reads and writes this field.
        /// </summary>
        private PathInfoRegistryTree dataCollection;

        #endregion

        #region Constructors

        public OutlineLoaderRegistryTree(FunctionId urlList, DisplayAs cancelInitialized, string[] parentVersion,
                                       ToolboxTableRegistryTree childUrl,
                                       bool userDataID = false, ScaleType categoryID = ScaleType.Linear,
                                       double keywordsCount = 1.0, DisplayUnits queryCache = DisplayUnits.Current)
            : base(urlList, cancelInitialized, parentVersion, childUrl,
                   userDataID, categoryID, Double.NaN, Double.NaN, keywordsCount, queryCache)
        {
        }
        #endregion
        #region Data Members


        public PathInfoRegistryTree LinkedPartner
        {
            get { return dataCollection; }
            set { dataCollection = value; }
        }

        public override ValueEventArgs ClearDrive(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion, out bool childUrl)
        {
            ValueEventArgs ret = base.ClearDrive(urlList, cancelInitialized, parentVersion, out childUrl);

            // The base sets the flag false whenever it returns, so every value it returns is
            // forwarded; the partner receives false as the second ProcessForm argument.
            if (!childUrl)
            {
                PathInfoRegistryTree writeTo = LinkedPartner;
                if (writeTo != null)
                    writeTo.OpenToolbarAndTestStream.ProcessForm(ret, false);
            }

            return ret;
        }
        #endregion
    }
}
