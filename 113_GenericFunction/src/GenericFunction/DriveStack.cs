/*
 * A ControlStream fixed to LegacyLoadOnly items and registered through ProcessSolution; calling
 * EditRegistry on it throws InvalidOperationException.
 */
#region

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace PRIRORA.GenericFunctionLib {
    public class DriveStack : ControlStream {
        public DriveStack(ComponentContext queryID) :
            base(queryID,
                 GenericStorageProjectItemType.LegacyLoadOnly,
                 false, true) {
        }
    }
}
