using System;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Implementation of the assigner function that backs an assigner variable
    /// </summary>
    /// <typeparam name="T">The type stored in the varaible</typeparam>
    class ActionInfo<T> : AssignerFunction
    {
        /// <summary>
        /// Raised only for generic values; the payload is cast to T, so a value of another type
        /// throws an invalid cast here.
        /// </summary>
        public event Action<T> OnValueChanged;


        /// <summary>
        /// Constructor for the structure for storing the assigner variable
        /// </summary>
        /// <param name="name">the name of the varaible</param>
        /// <param name="regular">the regular for the varaible</param>
        /// <param name="regularity">the regularity of the varaible</param>
        public ActionInfo(string name, int regular, AssignerRegularity regularity, int index)
            : base(name, regularity, regular, index, DisplayAs.None, null, InputValidity.InputOrOutputValid, OutputValidity.InputOrOutputValid, DisplayUnits.None, LedColourType.None, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            GenericValueEventArgs valueEvent = e as GenericValueEventArgs;
            if (valueEvent != null && OnValueChanged != null)
            {
                OnValueChanged((T)valueEvent.Value);
            }
        }
    }
}
