/*
 * Provides a per-screen assigner function that only sends values out. Input is declared invalid,
 * and the Input override ignores any value it is given. Callers push a pair of integers to the
 * displays through SendScreenPosition and can mark the output valid or invalid with
 * SetScreenPositionValid. The output starts valid, as set in the constructor.
 */
namespace KvmCard
{
    using System.Collections.Generic;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    ///     The kvm screen position function.
    /// </summary>
    internal class KvmScreenPositionFunction : AssignerFunction
    {
        #region Constructors and Destructors

        /// <summary>
        /// The count is passed unchanged to the base class. The display type is an integer list,
        /// which matches the list built in SendScreenPosition.
        /// </summary>
        public KvmScreenPositionFunction(int count)
            : base(
                "KVM Screen Position",
                AssignerRegularity.PerScreen,
                count,
                0,
                DisplayAs.DisplayAsIntList,
                null,
                InputValidity.InputInvalid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true)
        {
        }

        #endregion
        #region Methods

        /// <summary>
        /// Left empty because this function only produces output; any incoming value is dropped.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        internal void SendScreenPosition(int first, int second)
        {
            // Builds a two-element list in argument order. For example, (3, 7) is sent as [3, 7].
            SendToDisplays(new IntListValueEventArgs(new List<int> { first, second }));
        }

        internal void SetScreenPositionValid(bool isValid)
        {
            // An invalid position marks the output invalid, so displays stop showing it.
            var outputValidity = isValid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid;
            SetOutputValidity(outputValidity, true);
        }


        #endregion
    }
}
