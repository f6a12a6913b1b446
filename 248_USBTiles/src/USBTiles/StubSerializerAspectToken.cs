/*
 * Holds a transport on or off flag and sends it to the surface as command 29 when it changes and
 * on each refresh, then switches it off once it has been on for the time-out. The setter,
 * ReplaceDeployment and DeployBuilder all lock pathCache, so a time-out check cannot interleave
 * with a change from the GUI. The flag turns off by itself only when ReplaceDeployment is called
 * after the time-out has passed.
 */
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using USBUtils;
namespace USBTiles
{
    /// <summary>
    /// Transport on/off control that switches itself off again after a time-out.
    /// </summary>
    public class StubSerializerAspectToken : RegistrySettingsAspectToken
    {
        #region constant data
        /// <summary>
        /// Elapsed time is computed by long integer division of Stopwatch ticks, so whole seconds
        /// are compared: 3.9 s gives 3 and stays on, 4.2 s gives 4 and switches off.
        /// </summary>
        const double transportTimeout = 4.0;  // seconds
        #endregion constant data

        #region member data
        private bool transportOn;
        /// <summary>
        /// Stopwatch tick count taken when the transport is switched on; it is not updated when
        /// switching off.
        /// </summary>
        private long transportOnTime;
        #endregion member data

        #region constructor
        public StubSerializerAspectToken(TemplateInfoAspectToken queryID, int activeFont)
            : base(queryID, activeFont)
        {
            transportOn = false;
        }
        #endregion constructor

        #region messages from GUI
        /// <summary>
        /// bool data for "transport on" command
        /// </summary>
        public bool CleanStub
        {
            get
            {
                return transportOn;
            }
            set
            {
                lock (pathCache)
                {
                    // Setting the current value again returns at once without sending a command.
                    if (transportOn == value)
                        return;

                    transportOn = value;
                    if (transportOn)
                    {
                        // The timestamp is taken only on a change to on, so the time-out counts
                        // from the last switch-on.
                        this.transportOnTime = System.Diagnostics.Stopwatch.GetTimestamp();
                    }
                    // Builds command 29 carrying this control's uriHandle as a byte and the new
                    // state, then sends it with EnableControl(29).
                    EmulatorOptionsAspectToken command = EmulatorOptionsAspectToken.ReplaceDeployment((byte)29);
                    command.GenerateReference((byte)uriHandle);
                    command.DeployAspect(transportOn);
                    command.CloseEmulator();
                    // send the command to the surface control
                    sessionCache.SearchConfig(this.EnableControl(29), command, false);
                }

            }
        }

        public void ReplaceDeployment()
        {
            lock (pathCache)
            {
                if (!transportOn)
                    return;
                if (((System.Diagnostics.Stopwatch.GetTimestamp() - this.transportOnTime) / System.Diagnostics.Stopwatch.Frequency) < StubSerializerAspectToken.transportTimeout)
                    return;
                // The setter locks pathCache again while this method holds it; C# Monitor locks
                // can be re-entered by the same thread, so this does not deadlock.
                this.CleanStub = false;
            }
        }
        #endregion messages to/from GUI

        #region USB refresh
        public override void DeployBuilder()
        {
            lock (pathCache)
            {
                // The current state is sent directly, because the equality check in the setter
                // would return before sending.
                EmulatorOptionsAspectToken command = EmulatorOptionsAspectToken.ReplaceDeployment((byte)29);
                command.GenerateReference((byte)uriHandle);
                command.DeployAspect(transportOn);
                command.CloseEmulator();
                sessionCache.SearchConfig(this.EnableControl(29), command, false);
            }
        }
        #endregion USB refresh
    }
}
