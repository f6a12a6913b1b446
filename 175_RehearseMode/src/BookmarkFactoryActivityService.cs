using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    /// <summary>
    /// Driving recorders that are in the channel map.
    /// </summary>
    internal sealed class BookmarkFactoryActivityService : AssignerFunction
    {
        /// <summary>
        /// The port map the driving recorder numbers come from.
        /// </summary>
        private readonly PRIRORA.RehearseMode.RemoteClientSupport.ValidRecorderNumbersAssignerFunction _validRecorderNumbers;

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkFactoryActivityService" /> class.
        /// </summary>
        /// <param name="newAssignerFunction">The function that supplies the valid recorder numbers.</param>
        public BookmarkFactoryActivityService(PRIRORA.RehearseMode.RemoteClientSupport.ValidRecorderNumbersAssignerFunction newAssignerFunction)
            : base("AvailableRecorderNumbers", AssignerRegularity.IntListOutput, 0, 0, DisplayAs.Output, null, InputValidity.NotUsed, OutputValidity.ZeroToFullScale, DisplayUnits.None, 0, true)
        {
            this._validRecorderNumbers = newAssignerFunction;
            // The list is recomputed both when recorders change and when the valid numbers change,
            // so it tracks both sources.
            ServerAttributeActivityService.managerList += this.OnRecordersChanged;
            newAssignerFunction.NumbersChanged += this.OnNumbersChanged;
            // Publishes the list once at construction so displays have a value before any change
            // event.
            this.UpdateAvailableNumbers();
        }

        /// <summary>
        /// Responds to a change in the driving recorder device.
        /// </summary>
        private void OnRecordersChanged(object sender, System.EventArgs _eventArgs)
        {
            this.UpdateAvailableNumbers();
        }

        /// <summary>
        /// Responds to a change in the driving recorders.
        /// </summary>
        private void OnNumbersChanged(object sender, IntListValueEventArgs _eventArgs)
        {
            this.UpdateAvailableNumbers();
        }

        /// <summary>
        /// Computes the available channel recorder numbers and assigns them to the assignable.
        /// </summary>
        private void UpdateAvailableNumbers()
        {
            // Free numbers are the valid numbers minus those already held by attached recorders.
            // For example, valid numbers {1,2,3,4} with recorders numbered 2 and 4 give {1,3}.
            var nrs = this._validRecorderNumbers.Numbers;
            var ers = ServerAttributeActivityService.QuoteOptions.Select(_r => _r.RecorderNumber);
            // Except also removes duplicates and keeps the order in which the valid numbers come.
            var rr = nrs.Except(ers).ToList();
            this.SendToDisplays(new IntListValueEventArgs(rr));
        }

        /// <summary>
        /// Takes no input.  No action.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
