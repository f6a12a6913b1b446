/*
 * Defines an event-manager assigner function that passes its name, regularity, two indices and
 * manager straight to the base with the user-key-list display mode, adding no behaviour of its
 * own.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    #region StoreDictionaryDriveConverter
    class StoreDictionaryDriveConverter : EventManagerAssignerFunction
    {
        #region Constructors

        public StoreDictionaryDriveConverter(string name, AssignerRegularity type, int index, int index1, EventManager eventManager)
            : base(name, type, index, index1, DisplayAs.DisplayAsEventUserKeyList, eventManager)
        { }

        #endregion
    }
    #endregion
}
