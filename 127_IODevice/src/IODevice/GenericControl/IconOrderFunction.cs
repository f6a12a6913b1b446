/*
 * Sends an integer list of icon positions to displays for a regularity, starting from an empty
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    class IconOrderFunction : AssignerFunction
    {
        /// <summary>
        /// Every instance shares this one empty default.
        /// </summary>
        static readonly IntListValueEventArgs defaultValue = new IntListValueEventArgs(new List<int>());

        /// <summary>
        /// Passes the regularity's name and always MotionUnitHom.
        /// </summary>
        static FunctionId CreateFunctionId(AssignerRegularity regularity) => new FunctionId(regularity.ToString(), AssignerRegularity.MotionUnitHom);

        public IconOrderFunction(AssignerRegularity regularity) : base(CreateFunctionId(regularity), DisplayAs.LANG_FUNCTION_DEVICE_ICONORDER, defaultValue)
        {
            
        }

        /// <summary>
        /// ToList copies the sequence when called, so later changes to the caller's source are not
        /// sent.
        /// </summary>
        public void SetIconOrder(IEnumerable<int> iconOrder) => SendToDisplays(new IntListValueEventArgs(iconOrder.ToList()));
        protected override void Input(ValueEventArgs e){}
    }
}
