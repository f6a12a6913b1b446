using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Publishes the domain indices currently allocated as an integer list. It only displays
    /// values, and anything written to it is ignored.
    /// </summary>
    class AllocatedIndicesFunction : AssignerFunction
    {
        #region Private Fields

        /// <summary>
        /// Shared initial value, so displays show an empty list until the first publish.
        /// </summary>
        private static readonly IntListValueEventArgs emptyIndices = new IntListValueEventArgs(new List<Int32>());
        #endregion


        public AllocatedIndicesFunction(AssignerRegularity handler)
            : base(CreateFunctionId(handler), DisplayAs.DisplayAsIntList, emptyIndices, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        static FunctionId CreateFunctionId(AssignerRegularity handler)
        {
            // The handler's name becomes the function name, while the function always sits under
            // the remote I/O device regularity at regular 0, index 0, where clients look for it.
            return new FunctionId(handler.ToString(),AssignerRegularity.PerRemoteIODevice,0,0);
        }

        public void Publish(IEnumerable<int> indices)
        {
            // The sequence is copied into a list, so later changes to the source do not alter what
            // was sent.
            SendToDisplays(new IntListValueEventArgs(indices.ToList()));
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            
        }
    }
}
