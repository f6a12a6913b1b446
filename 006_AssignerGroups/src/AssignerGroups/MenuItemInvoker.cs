/*
 * Turns LED state reports into group switching: when the LED turns on, the own
 * FunctionGroupSwapper's Swap runs, and when it turns off, or a Prepare result is not a success,
 * the injected LedDrivenGroupSwapper's HandleLedSwitchOff runs. Display acts only after a
 * successful Prepare and only on LED value arguments.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;

namespace PRIRORA.AssignerGroups
{
    class MenuItemInvoker : AssignerControl
    {
        /// <summary>
        /// Last applied LED state; null until the first one, during which PublishProject reports
        /// false.
        /// </summary>
        private bool? nextQuery;
        private readonly FunctionGroupSwapper windowCache;
        private readonly LedDrivenGroupSwapper containerCache;
        private PrepareEventArgs childNode;

        public MenuItemInvoker(string outputID, AssignerRegularity firstLog, int timerHandle, int namesInstance, LedDrivenGroupSwapper variableHandle)
            : base(outputID, firstLog, timerHandle, namesInstance)
        {
            windowCache = new FunctionGroupSwapper();
            containerCache = variableHandle;
        }

        public bool PublishProject
        {
            get { return nextQuery ?? false; }
        }

        public FunctionGroupSwapper FunctionGroupSwapper
        {
            get { return this.windowCache; }
        }

        public override void Display(ValueEventArgs firstLog)
        {
            var existing = this.childNode;

            // Values that arrive before any Prepare, or after one that failed, are ignored, as are
            // arguments that are not LedValueEventArgs.
            if (existing != null && existing.OutputValid == OutputValidity.Success)
            {
                var ledStatus = firstLog as LedValueEventArgs;

                if (ledStatus != null)
                {
                    this.EnablePackage(ledStatus.LedStatus == LedStatus.On);
                }
            }
        }

        public override void Prepare(PrepareEventArgs firstLog)
        {

            this.childNode = firstLog;

            if ((childNode.OutputValid != OutputValidity.Success))
            {
                this.EnablePackage(false);
            }
        }

        private void EnablePackage(bool outputID)
        {
            // Acts only on a change of state, so repeated reports do nothing; the first call
            // always acts, and a first false still calls HandleLedSwitchOff.
            if (!nextQuery.HasValue || nextQuery.Value != outputID)
            {
                nextQuery = outputID;

                if (outputID)
                {
                    this.FunctionGroupSwapper.Swap();
                }
                else
                {
                    this.DisablePlugin();
                }
            }
        }

        private void DisablePlugin()
        {
            containerCache.HandleLedSwitchOff();
        }
    }
}
