/*
 * One LED controller built on RegistrySettingsAspectToken. It holds two colours and a mode byte
 * and sends each to the device as a command built with EmulatorOptionsAspectToken: code 24 for the
 * first colour, 25 for the second and 26 for the mode. The setters send only when the value
 * actually changes, and they and DeployBuilder work under a lock on the inherited pathCache.
 * DeployBuilder resends all three values. Each raise of the static
 * BuilderSettingsAspectToken.versionHeader event resends the mode. AttachRegistry turns an
 * LedStatus into mode byte 0–3.
 */
using System;
using PRIRORA.NetworkTypes;
using Config = USBTiles.BuilderSettingsAspectToken;
namespace USBTiles
{
    public class FormTypeAspectToken : RegistrySettingsAspectToken
    {
        public const int dataEnabled = 0;
        public const int childSession = 1;
        public const int syncObjectSet = 2;
        public const int lockMap = 3;



        private ControlDesignerAspectToken logToken;
        private ControlDesignerAspectToken valuesInitialized;
        private byte reasonInstance;

        private ProcessResolverAspectToken windowAvailable;

        public FormTypeAspectToken(TemplateInfoAspectToken queryID, int activeFont)

            : base(queryID, activeFont)
        {
            // Both colours start as the shared palette entry for LedColourType.None, so the
            // setters' comparisons never meet a null current value.
            logToken = valuesInitialized = PartitionSiteAspectToken.
                ReduceSelection(LedColourType.None);
            reasonInstance = 0;
            BuilderSettingsAspectToken.versionHeader += ResolveServer;
        }

        public ProcessResolverAspectToken AssignerOutputHandler
        {
            get
            {
                return windowAvailable;
            }
            set
            {
                windowAvailable = value;
            }
        }

        /// <summary>
        /// Resends the current flash mode, bypassing the setter, which ignores equal values.
        /// </summary>
        private void ResolveServer(object sender, EventArgs args)
        {
            lock (pathCache)
            {
                ToggleDirectory();
            }
        }
        public ControlDesignerAspectToken ToggleControl
        {
            get
            {
                return logToken;
            }
            set
            {
                lock (pathCache)
                {
                    // A null value is ignored. Colours are compared by packed word, so a different
                    // object with the same channels is neither stored nor sent.
                    if (value != null && value.UncheckRegistry() != logToken.UncheckRegistry())
                    {
                        logToken = value;
                        SaveSelection();
                    }
                }


            }
        }
        public ControlDesignerAspectToken AttachPage
        {
            get
            {
                return valuesInitialized;
            }
            set
            {
                lock (pathCache)
                {
                    // Same rule as the first colour, but a change sends command 25.
                    if (value != null && value.UncheckRegistry() != valuesInitialized.UncheckRegistry())
                    {
                        valuesInitialized = value;
                        ConnectPlugin();
                    }

                }
            }
        }
        public byte JoinSymbol
        {
            get
            {
                return reasonInstance;
            }
            set
            {
                lock (pathCache)
                {
                    // Setting the same mode again sends nothing; ResolveServer and DeployBuilder
                    // exist to force a resend.
                    if (value != reasonInstance)
                    {
                        reasonInstance = value;
                        ToggleDirectory();
                        // After mode 0 is sent, the first colour is reset to
                        // Config.userDataHeader; that setter takes the same lock again, which
                        // Monitor allows.
                        if (value == 0)
                        {
                            ToggleControl = Config.userDataHeader;
                        }
                    }
                }


            }
        }

        /// <summary>
        /// Resends unconditionally in the order 24, 25, 26.
        /// </summary>
        public override void DeployBuilder()
        {
            lock (pathCache)
            {
                SaveSelection();
                ConnectPlugin();
                ToggleDirectory();
            }
        }

        /// <summary>
        /// Red→0, Green→1, Orange→2, None→3; any other status leaves the mode as it is. For
        /// example, Red sends mode 0 and, through JoinSymbol, also resets the first colour, but
        /// only if the mode was not already 0.
        /// </summary>
        public void AttachRegistry(LedStatus queryID)
        {
            var ledState = queryID;
            switch (ledState)
            {
                case LedStatus.Red:
                    JoinSymbol = 0;
                    break;
                case LedStatus.Green:
                    JoinSymbol = 1;
                    break;
                case LedStatus.Orange:
                    JoinSymbol = 2;
                    break;
                case LedStatus.None:
                    JoinSymbol = 3;
                    break;
            }
        }



        /// <summary>
        /// The payload is the inherited uriHandle cut to a byte, then the mode byte. CloseEmulator
        /// completes the command before it is passed, with the string for code 26, to
        /// sessionCache.SearchConfig.
        /// </summary>
        private void ToggleDirectory()
        {
            USBUtils.EmulatorOptionsAspectToken receiveByte = USBUtils.EmulatorOptionsAspectToken.ReplaceDeployment((byte)26);
            receiveByte.GenerateReference((byte)uriHandle);
            receiveByte.GenerateReference(reasonInstance);
            receiveByte.CloseEmulator();
            string commandInfo = EnableControl(26);
            sessionCache.SearchConfig(commandInfo, receiveByte);
        }

        /// <summary>
        /// The payload is the handle byte followed by the 16-bit packed second colour.
        /// </summary>
        private void ConnectPlugin()
        {
            USBUtils.EmulatorOptionsAspectToken synchronousCommand = USBUtils.EmulatorOptionsAspectToken.ReplaceDeployment((byte)25);
            synchronousCommand.GenerateReference((byte)uriHandle);
            synchronousCommand.IncreaseStore(valuesInitialized.UncheckRegistry());
            synchronousCommand.CloseEmulator();
            string commandInfo = EnableControl(25);
            sessionCache.SearchConfig(commandInfo, synchronousCommand);
        }

        /// <summary>
        /// Same layout as command 25, but carrying the first colour's packed word.
        /// </summary>
        private void SaveSelection()
        {
            USBUtils.EmulatorOptionsAspectToken lockCommand = USBUtils.EmulatorOptionsAspectToken.ReplaceDeployment((byte)24);
            lockCommand.GenerateReference((byte)uriHandle);
            lockCommand.IncreaseStore(logToken.UncheckRegistry());
            lockCommand.CloseEmulator();
            string commandInfo = EnableControl(24);
            sessionCache.SearchConfig(commandInfo, lockCommand);
        }

        private void DeleteToolbox()
        {
            USBUtils.EmulatorOptionsAspectToken hsiCommand = USBUtils.EmulatorOptionsAspectToken.ReplaceDeployment((byte)41);
            hsiCommand.GenerateReference((byte)uriHandle);
            hsiCommand.IncreaseStore(logToken.UncheckRegistry());
            hsiCommand.CloseEmulator();
            string commandInfo = EnableControl(41);
            sessionCache.SearchConfig(commandInfo, hsiCommand);
        }
    }
}
