/*
 * Base for an input endpoint that exposes two slot values, UncheckRegistry and ShowDevice, and
 * raises uriCache when the base SearchComponent step runs.
 */
namespace DspIO
{
    using System;
    using PRIRORA.CmdInterp;

    public abstract class PackageDesigner : SelectionSettings
    {
        public abstract int UncheckRegistry
        {
            get;
        }

        public abstract int ShowDevice
        {
            get;
        }

        protected PackageDesigner(int id)
            : base(id)
        {
        }

        /// <summary>
        /// After the base step, SaveStub raises uriCache; ProcessDictionary listens and turns that
        /// into a slot-change event for IconService.
        /// </summary>
        protected override void SearchComponent()
        {
            base.SearchComponent();
            SaveStub();
        }

        public event EventHandler uriCache;

        protected virtual void SaveStub()
        {
            var handler = uriCache;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            // Shows only the UID when QuoteStub is false; otherwise it adds the connection index
            // and the slot held in UncheckRegistry.
            string str = string.Format("CoreInput [UID: {0}] ", ClearPlugin);
            if (!QuoteStub)
            {
                return str + "[DISCONNECTED]";
            }
            return str + string.Format("[conn idx: {0}] [out slot {1}]",
                ExtractTextFile,
                UncheckRegistry);
        }
    }
}
