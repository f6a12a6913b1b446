using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Function that is on when the first input is on together with the second or third input, and that does not latch.
    /// </summary>
    public class DomainToken : AssignerFunction
    {
        /// <summary>
        /// first input
        /// </summary>
        readonly AutoEventAssignerControl firstControl;

        /// <summary>
        /// second input
        /// </summary>
        readonly AutoEventAssignerControl secondControl;

        /// <summary>
        /// third input
        /// </summary>
        readonly AutoEventAssignerControl thirdControl;

        /// <summary>
        /// status of the first input
        /// </summary>
        bool firstActive;

        /// <summary>
        /// status of the second input
        /// </summary>
        bool secondActive;

        /// <summary>
        /// status of the third input
        /// </summary>
        bool thirdActive;

        /// <summary>
        /// The three function ids are watched as LED inputs; this function's own Input ignores
        /// events, so output changes only follow those inputs.
        /// </summary>
        public DomainToken(string queryID, NetworkFunctionId activeFont, NetworkFunctionId sessionCache, NetworkFunctionId uriHandle)
            : base(queryID, AssignerRegularity.PerMaster, 0, 0, DisplayAs.DisplayAsString, LedValueEventArgs.Create(LedStatus.Off, LedColourType.Green, LedColourType.Green), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
            // dynamic evaluators
            firstControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            firstControl.DisplayChanged += OnFirstChanged;
            Assigner.TheAssigner.AssignById(firstControl, activeFont, activeFont.Location);

            secondControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            secondControl.DisplayChanged += OnSecondChanged;
            Assigner.TheAssigner.AssignById(secondControl, sessionCache, sessionCache.Location);

            thirdControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            thirdControl.DisplayChanged += OnThirdChanged;
            Assigner.TheAssigner.AssignById(thirdControl, uriHandle, uriHandle.Location);
        }

        private static readonly LedValueEventArgs activeOutput = LedValueEventArgs.Create(LedStatus.On, LedColourType.Green, LedColourType.Green);
        private static readonly LedValueEventArgs inactiveOutput = LedValueEventArgs.Create(LedStatus.Off, LedColourType.Green, LedColourType.Green);

        /// <summary>
        /// Updates the status of the first evaluator
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">LedValueEventArgs of the first input</param>
        private void OnFirstChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs le = e as LedValueEventArgs;
            // Any non-LED event or any status other than Off counts; for example a flashing LED
            // counts as active.
            firstActive = le != null && !(le.LedStatus == LedStatus.Off);
            UpdateOutput();
        }

        /// <summary>
        /// Updates the status of the second evaluator
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">LedValueEventArgs of the second input</param>
        private void OnSecondChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs le = e as LedValueEventArgs;
            secondActive = le != null && !(le.LedStatus == LedStatus.Off);
            UpdateOutput();
        }

        /// <summary>
        /// Updates the status of the third evaluator
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">LedValueEventArgs of the third input</param>
        private void OnThirdChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs le = e as LedValueEventArgs;
            thirdActive = le != null && !(le.LedStatus == LedStatus.Off);
            UpdateOutput();
        }

        /// <summary>
        /// No input is processed
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// determines which state to output based on evaluators
        /// </summary>
        private void UpdateOutput()
        {
            // On only when first is on and at least one of the others is on; for example first on
            // with second and third off gives off.
            SendToDisplays(firstActive && (secondActive || thirdActive) ? activeOutput : inactiveOutput);
        }
    }
}
