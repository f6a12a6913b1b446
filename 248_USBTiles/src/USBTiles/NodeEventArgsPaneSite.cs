/*
 * Defines an AssignerFunction subclass whose only member is a constructor that passes its four
 * arguments to the base constructor.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.StatusBarLib;
using PRIRORA.MeterSlotsLib;

namespace USBTiles
{
    class NodeEventArgsPaneSite : AssignerFunction
    {
        #region Tests
        /// <summary>
        /// The remaining base arguments are fixed: BitMask display, null, all input and output
        /// validity, ValueMask units, NonTrivial LED colour and true.
        /// </summary>
        public NodeEventArgsPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable) 
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.BitMask, null, InputValidity.All, OutputValidity.All, DisplayUnits.ValueMask, LedColourType.NonTrivial, true)
        {
        }
        #endregion
    }
}
