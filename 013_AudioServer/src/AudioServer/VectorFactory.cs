/*
 * Defines a bool switch that starts off and is not stored. Its legends come from formatted
 * templates and can be changed at run time through UnregisterPackage. The switch starts with the
 * "-" placeholder, and a new text can be supplied later. When its state changes, it calls the
 * BitmapInfo controller's UncheckStub with the context number and second index fixed at
 * construction. Several instances can share one controller and be told apart by those two numbers.
 */
#region Using Directives

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Diagnostics;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.Helpers;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Switch whose legends can be changed at run time and which reports to a BitmapInfo with its
    /// own indices.
    /// </summary>
    internal class VectorFactory : BoolGenericFunction
    {
        #region Base Class Overrides

        #endregion

        /// <summary>
        /// Shared by every instance. Each template's {0} placeholder is filled with the text given
        /// to GetLegends.
        /// </summary>
        private static readonly FormattedLegendCache legendCache = new FormattedLegendCache(new string[]
        {
            "{0}",
            "Cal Enable Alt {0}"
        });

        /// <summary>
        /// Used for the first legends and whenever UnregisterPackage gets null.
        /// </summary>
        private static readonly string defaultLegendText = "-";
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// Replaces this switch's legends with ones built from the given text. A null text falls
        /// back to "-", so the switch shows the same legends as when it was created.
        /// </summary>
        public void UnregisterPackage(string legendText)
        {
            // The true argument is passed to ReplaceLegends unchanged.
            GenericAssignerFunction.ReplaceLegends(legendCache.GetLegends(legendText ?? defaultLegendText), true);
        }

        #region Internal Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public VectorFactory(
            string id,
            AssignerRegularity regularity,
            int firstIndex,
            int secondIndex,
            BitmapInfo controller,
            int contextNumber) : base(
            defaultValue,
            false)
        {
            this.controller = controller;
            // The same value also goes to the assigner below, so the assigner index and the
            // controller call use one number.
            this.secondIndex = secondIndex;
            // Not passed to the assigner. It is used only to identify this switch to the
            // controller in UpdateHardware.
            this.contextNumber = contextNumber;

            // The assigner starts with the "-" legends, and UnregisterPackage can replace them
            // later.
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    id,
                    regularity,
                    firstIndex,
                    secondIndex,
                    legendCache.GetLegends(defaultLegendText),
                    this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Controller notified when the hardware is updated.
        /// </summary>
        private readonly BitmapInfo controller;

        private readonly int secondIndex;
        private readonly int contextNumber;

        #endregion


        #region GenericFunction Virtual Implementation

        /// <summary>
        /// Update the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Identifies this switch to the shared controller by contextNumber and secondIndex;
            // the switch state itself is not passed.
            controller.UncheckStub(contextNumber, secondIndex);
        }

        #endregion

    }
}
