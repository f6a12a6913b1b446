using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Assigner function forwarding FFT overlay controller input to its owner.
    /// </summary>
    internal class TreeNodeService : DisableableAssignerFunction
    {
        /// <summary>
        /// The owner.
        /// </summary>
        private readonly MenuSerializer owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeNodeService"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="parent">The parent.</param>
        public TreeNodeService(string functionId, AssignerRegularity regularity, int group, int userData, MenuSerializer parent)
            : base(functionId, regularity, group, userData, DisplayAs.Legend, null)
        {
            // The owner receives every controller event that has the expected type, and this class
            // keeps no state of its own.
            this.owner = parent;
        }

        /// <summary>
        /// Process input events of generic type.
        /// </summary>
        /// <param name="e">The input event. Derived classes can down cast to specialized subclass.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Events of any other type are dropped without a trace, so only FFT overlay controller
            // events get through.
            if (e is FftOverlayControllerRegRegTypeValueEventArgs info)
            {
                // The regularity, the regular value and the type are passed on unchanged, in that
                // order.
                this.owner.BuildProcess(info.Regularity, info.Regular, info.Type);
            }
        }
    }
}
