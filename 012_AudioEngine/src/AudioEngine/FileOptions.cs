/*
 * Keeps one gain value for a DSP component and mirrors it to the remote side. CheckProject resets
 * the input route and the gain, and AttachAddin sends the whole state as one message. The gain
 * property stores a new value and sends it straight away. SortOptions passes the route and then
 * the gain to two checks. Every store and send takes the shared filterInitialized lock.
 */
using PRIRORA.UtilsLib;
using NetworkUtils;
using NetworkTypes;
using PRIRORA.IODevice;

namespace AudioEngine
{
    /// <summary>
    /// DSP side module that generates gain and adds gain changes to a stream.
    /// </summary>
    public sealed class FileOptions : OutlineResolver
	{
        private double gain;

        public FileOptions(
            ComponentSerializer compositeSerializer 
	        ,int componentCacheIndex
	        )
            : base(compositeSerializer, componentCacheIndex, 302, ResourceQueue.line)
        {
            // Runs the reset in the constructor so the fields hold defaults before any message is
            // built.
            CheckProject();
        }


        public override void CheckProject()
        {
            timerInstance = ResourceQueue.syncObjectCache;
            gain = 0.0;
        }


        public override void AttachAddin( ComponentSerializer compositeSerializer )
        {
            ImageHelper	write;

            lock (filterInitialized)
            {
                // Sets - initial values
                write = ImageHelper.PrintStub(300, 128);

                write.ExitActivator(ExitDatabase);
                write.ExitActivator(timerInstance);
                // Written after the number and the route; this order of writes is the message
                // layout the receiver reads.
                write.NavigateDialog( (float)gain );

                compositeSerializer.RemoveResource(write);
            }
        }


        /// <summary>
        /// Non-smoothed relative gain (2.0 => double volume ) (gets written as float - loses precision)
        /// </summary>
        public override double IncreaseTeltanex
        {
            get { return gain; }
            set
            {
                lock (filterInitialized)
                {
                    gain = value;
                    // Sends only the changed gain, not the full state that AttachAddin sends.
                    CheckCondition(304, (float)gain);
                }
            }
        }


        #region DirectoryContext methods


        public override bool SortOptions(FormSite compositeSerializer )
        {
            bool	res = true;

            res = res && RebuildTemplate(compositeSerializer, 303, "fader input route", timerInstance);
            res = res && CopyCommand(compositeSerializer, 305, "fader gain", (float) gain);

            return res;
        }

        #endregion
    }
}
