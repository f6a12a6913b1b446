namespace PRIRORA.ProjectLib
{
    using NetworkTypes;
    using PRIRORA.AssignerLib;
    using System;

    /// <summary>
    /// Status-only assigner function that sends args of type TArg to displays and ignores any
    /// input.
    /// </summary>
    public class ProjectStatusAssignerFunction<TArg> : AssignerFunction where TArg : ValueEventArgs
    {
        /// <summary>
        /// The constructor 
        /// </summary>
        /// <param name="name">The name of the function</param>
        /// <param name="regularity">The regularity at which the function is serviced</param>
        /// <param name="regular">The assigner regularity</param>
        /// <param name="index">The function's index</param>
        /// <param name="initialValue">The initial value</param>
        /// <param name="displayAs">The representation mode</param>
        public ProjectStatusAssignerFunction(string            name,
                                             AssignerRegularity regularity,
                                             int               regular,
                                             int               index,
                                             ValueEventArgs    initialValue,
                                             DisplayAs         displayAs)
            : base(name,
                regularity,
                regular,
                index,
                displayAs,
                initialValue,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true)
        {
        }

        /// <summary>
        /// Overrides this function to accept inputs of type T, to perform any arg-dependent stuff before calling the 
        /// base version of SendValueArgToDisplay.
        /// </summary>
        /// <param name="e">The ValueEventArgs to ship</param>
        public override void SendToDisplays(ValueEventArgs e)
        {
            // Any other arg type throws, so displays only ever receive TArg.
            if (e is TArg)
            {
                base.SendToDisplays(e);
            }
            else
                throw (new ArgumentException("ProjectStatusAssignerFunction: Bad input type.", "e"));
        }

        /// <summary>
        /// Input is ignored on purpose; this function only outputs status.
        /// </summary>
        protected override void Input(ValueEventArgs valEvArg)
        {
        }
    }
}
