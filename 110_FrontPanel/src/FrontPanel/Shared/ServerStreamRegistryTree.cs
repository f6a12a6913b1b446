namespace FrontPanel.Shared
{
    using System.Collections.Generic;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// This class implements a scroll position indicator
    /// </summary>
    public class ServerStreamRegistryTree : AssignerFunction
    {
        /// <summary>
        /// Assigning the helper to this "no function" id detaches it from any list.
        /// </summary>
        private static readonly FunctionId logHeader = new FunctionId("No Function", AssignerRegularity.NoFunction, 0, 0);
        private static readonly RealValueEventArgs currentUrl = new RealValueEventArgs(0d);
        private readonly AutoEventAssignerControl pathDisposed;
        /// <summary>
        /// Number of off-screen items; also the top of the scroll range.
        /// </summary>
        private int nameMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerStreamRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">
        /// The function to indicate the off-screen items for.
        /// </param>
        public ServerStreamRegistryTree(FunctionId urlList)
            : base(urlList, DisplayAs.LabelTruncateRight, ServerStreamRegistryTree.currentUrl, InputValidity.AlwaysValid, OutputValidity.ShowAll)
        {
            // Helper control at the same location as this function; it receives the list being
            // scrolled.
            this.pathDisposed = new AutoEventAssignerControl("ListScrollPosition_HelperControl", urlList.Regularity, urlList.Regular, urlList.Index);
            this.pathDisposed.PrepareChanged += this.InsertEditorAndTestStream;
            this.pathDisposed.DisplayChanged += this.CloneIconAndTestStream;
        }

        /// <summary>
        /// Start assigning offsceenable functions to the indicator.
        /// </summary>
        /// <param name="urlList">Offscreenfunctions function.</param>
        /// <param name="cancelInitialized">Offscreenfunctions location.</param>
        public void SortAssistantAndTestStream(FunctionId urlList, AssignerFunctionLocation cancelInitialized)
        {
            // The helper follows the given list's function, feeding its prepare and display data
            // here.
            Assigner.TheAssigner.AssignById(this.pathDisposed, urlList, cancelInitialized);
        }

        /// <summary>
        /// Stop assigning offscreenable functions to the indicator.
        /// </summary>
        public void FreeSolutionAndTestStream()
        {
            Assigner.TheAssigner.AssignById(this.pathDisposed, ServerStreamRegistryTree.logHeader, AssignerFunctionLocation.Logical);
            // Detaching resets the count to zero, which hides and disables the indicator.
            this.ClearViewAndTestStream(0);
        }

        /// <summary>
        /// Collate the prepare data.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // Collate the prepare data from the display function and the internal control
            RealPrepareEventArgs d = this.PrepareData as RealPrepareEventArgs;
            if (d == null)
            {
                // Prepare data is created on first use so the range can always be written.
                this.PrepareData = d = new RealPrepareEventArgs();
            }

            // The base collates first; the range set after it overrides whatever the base
            // supplied.
            base.CollatePrepareData();

            // Scaling parameters for the property display are as follows.
            // Note that these will be non-default, since the display
            // range may vary.
            d.TravelMin = d.ScaledMin = 0.0;
            // The range runs from zero to the item count, e.g. 12 items gives 0 to 12.
            d.TravelMax = d.ScaledMax = this.nameMap;
        }

        private void InsertEditorAndTestStream(object urlList, PrepareEventArgs cancelInitialized)
        {
            // Follow the output validity of the helper control
            this.SetOutputValidity(cancelInitialized.OutputValid, true);
        }

        private void CloneIconAndTestStream(object urlList, ValueEventArgs cancelInitialized)
        {
            // Get the list of strings
            StringListValueEventArgs d = cancelInitialized as StringListValueEventArgs;

            if (d == null)
            {
                return;
            }

            List<string> e = d.StringListValue;
            // A null list is treated as empty.
            this.ClearViewAndTestStream(e != null ? e.Count : 0);
        }

        private void ClearViewAndTestStream(int urlList)
        {
            // Store the total for use by CollatePrepareData
            this.nameMap = urlList;

            // Trigger a prepare message, but don't pass it straight to our display function
            // because we don't want to update the control yet until we have added some value
            // to the display
            this.PrepareAgainNoDisplay();

            // Update our display
            this.FormatDeviceAndTestStream();

            // Update the state of the monitor, taking account of our (new) function
            this.ReduceStreamAndTestStream();
        }

        /// <summary>
        /// Zero items makes the indicator invalid and hidden; any other count shows and enables it.
        /// </summary>
        private void ReduceStreamAndTestStream()
        {
            // The button is always valid if there are off-screen functions
            bool c = this.nameMap != 0;
            
            // Set the input validity
            this.SetInputValidity(
                c ? InputValidity.AlwaysValid : InputValidity.NeverValid, 
                true);

            // The function is shown if we have some off-screen functions
            this.SetOutputValidity(
                c ? OutputValidity.ShowAll : OutputValidity.NotUsingStates, 
                true);
        }

        /**
        <summary>
        Updates the displayed tile, based on the number of offscreen functions
        and the current logical position
        </summary>
        */
        private void FormatDeviceAndTestStream()
        {
            // Clamp the displayed position to the current range
            RealValueEventArgs realValue = this.LastDisplayedValue as RealValueEventArgs;

            double b = realValue.RealValue;
            // The last position is clamped into 0 to count, e.g. 15 with 10 items becomes 10.
            double a = Utils.TextFileInvokerStubLoader.ConnectWindow<double>(b, 0d, (double)this.nameMap);

            // Only send a userValue to the display if it has changed
            if (b != a)
            {
                this.SendToDisplays(new RealValueEventArgs(a));
            }
        }

        /// <summary>
        /// Input processing
        /// </summary>
        /// <param name="e">Input Data.</param>
        /// <remarks>
        /// This function will internally receive input values that
        /// it then passes straight on to its physical display section.
        /// </remarks>
        protected override void Input(ValueEventArgs e)
        {
            // Only process positions
            if (e is RealValueEventArgs)
            {
                // Pass positions straight back to our display section.
                this.SendToDisplays(e);
            }
        }
    }
}
