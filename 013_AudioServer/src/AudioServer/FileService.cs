using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;

namespace AudioServer
{
    /// <summary>
    /// Each DAW has one of these functions to tell it what its DAW type is.
    /// </summary>
    internal class FileService : EnumGenericFunction<DawType>
    {
        /// <summary>
        /// Creates the DAW type function.
        /// </summary>
        /// <param name="activeSession">The function's name.</param>
        /// <param name="parentLock">The function's regular.</param>
        /// <param name="optionsCache">The function's index.</param>
        /// <param name="managerCollection">The function's section.</param>
        /// <param name="valuesPosition">DAW number the function is used for.</param>
        /// <param name="firstPath">The pbh of this function.</param>
        public FileService(String activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, int valuesPosition, StubScope firstPath)
            : base(windowMap, generatorInstance, false)
        {
            namesSet = valuesPosition;
            lastSession = firstPath;
            // The assigner function takes its display names from lastColor, which is static and so
            // already set before this constructor runs.
            SetFunctions(new EnumGenericAssignerFunction<DawType>(activeSession, parentLock, optionsCache, managerCollection, lastColor, this, DisplayAs.DisplayAsEnum), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.DawControl), new NoGenericGrouping(this));
            // With fewer than two types available the function is marked valid but not in use, so
            // only a list with at least two types makes it selectable.
            GenericAssignerFunction.SetInputValidity((generatorInstance.Length >= 2) ? InputValidity.InputValid : InputValidity.InputInvalid, true);
        }

        /// <summary>
        /// The event arguments for this function and the default value.
        /// </summary>
        private static readonly EnumValueEventArgs<DawType> windowMap = EnumValueEventArgs<DawType>.GetEnumValueEventArgs(DawType.Hui);

        /// <summary>
        /// The available DAW types.
        /// </summary>
        private static readonly DawType[] generatorInstance = { DawType.Hui };

        /// <summary>
        /// The type strings.
        /// </summary>
        private static readonly string[] lastColor = { "DAW", "DAW Type" };

        // The processing block which owns this function.
        private readonly StubScope lastSession;

        // The DAW we govern
        private readonly int namesSet;

        #region Child Implementations

        /// <summary>
        /// Allow the processing block to do validation.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Any change to this DAW's type is passed back to the owning block, which re-applies
            // the type on every port assigned to this DAW.
            this.lastSession.QuoteIcon(namesSet);
        }
        #endregion Child Implementations
    }
}
