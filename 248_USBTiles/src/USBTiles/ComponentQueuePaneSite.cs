/*
 * Holds three values for a status component, a readside LED, an illumination LED and a status
 * byte, and sends each one to the device as its own message. Every send builds a packet with
 * ShowDockingPane and a command number (24 readside, 25 illumination, 26 status). It appends
 * userDataAvailable and then the value, closes the packet with SearchPackage, and passes it to
 * idInstance.NavigateAddin using the address that ExtractPartition returns for the same number.
 * The setters and the resends run under the containerInstance lock. BatchBuildRegistry maps
 * LedStatus values onto the four status constants.
 */
using System;




namespace USBTiles
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Implements a TB3 LED status component.
    /// </summary>
    public class ComponentQueuePaneSite : LineAttributePaneSite
    {
       #region constants        

        /// <summary>A normal status.</summary>
        public const int urlList = 0;

        /// <summary>Componens has experienced a warning.</summary>
        public const int colorInstance = 1;

        /// <summary>Component has failed.</summary>
        public const int currentOptions = 2;

        /// <summary>Component has recovered from a warning or failure.</summary>
        public const int activeSession = 3;

        #endregion

        #region private fields

        /// <summary>Current readside LED state.</summary>
        private ContextTypePaneSite readsideLed;

        /// <summary>Current illumination LED state.</summary>
        private ContextTypePaneSite illuminationLed;

        /// <summary>Last status.</summary>
        private byte status;

        /// <summary>The monitor.</summary>
        private DatabaseListPaneSite assignerOutput;

        #endregion

        #region public properties

        public DatabaseListPaneSite AssignerOutputHandler
        {
            get
            {
                return this.assignerOutput;
            }
            set
            {
                this.assignerOutput = value;
            }
        }
        #endregion
        /// <summary>
        /// Creates a new TB3 LED status.
        /// </summary>
        /// <param name="resourceTree">Owner of the component.</param>
        /// <param name="position">Position of the component.</param>
        public ComponentQueuePaneSite(ResourceTreePaneSite resourceTree, int position)
            : base(resourceTree, position)
        {
            // Both LEDs start on the same black table entry, whose CloseConfig value is 0xF000,
            // and the status starts at 0. Nothing is sent until a setter, a refresh or
            // NavigateActivator runs.
            this.readsideLed = this.illuminationLed = ConditionTablePaneSite.DetachMenu(LedColourType.black);
            this.status = urlList;

            // Each time this static event is raised, only the status is sent again. The LED values
            // are not resent.
            ConnectionTokenPaneSite.wrapperID += this.OnRefresh;
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            // Resend the current status to the device.
            lock (this.containerInstance)
            {
                this.SendStatus();
            }
        }

        #region properties

        /// <summary>
        /// Gets and sets the readside LED status.
        /// </summary>
        public ContextTypePaneSite GenerateSymbol
        {
            get
            {
                return this.readsideLed;

            }
            set
            {
                lock (this.containerInstance)
                {
                    // The check compares LED ids, not object references, so null is ignored. For
                    // example, the red table entry has id 0xF00F, and setting any other object
                    // with levels (0xF, 0, 0) gives the same id and sends nothing.
                    if (value != null && value.CloseConfig() != this.readsideLed.CloseConfig())
                    {
                        this.readsideLed = value;
                        this.SendReadsideLed();
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the illumination LED status.
        /// </summary>
        public ContextTypePaneSite ConnectView
        {
            get
            {
                return this.illuminationLed;
            }
            set
            {
                lock (this.containerInstance)
                {
                    // This uses the same rule as the readside LED: null, or an object with an
                    // equal id, sends nothing.
                    if (value != null && value.CloseConfig() != this.illuminationLed.CloseConfig())
                    {
                        this.illuminationLed = value;
                        this.SendIlluminationLed();
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the LED status to display.
        /// </summary>
        public byte ReplacePage
        {
            get
            {
                return this.status;
            }
            set
            {
                lock (this.containerInstance)
                {
                    // Setting the status it already has sends nothing.
                    if (value != this.status)
                    {
                        this.status = value;
                        this.SendStatus();

                        if (value == urlList)
                        {
                            // Going back to the normal status also sets the readside LED to
                            // ConnectionTokenPaneSite.lineEnabled, which is sent only if its id
                            // differs. The nested lock works because the same thread already holds
                            // containerInstance, and C# monitors allow a thread to re-enter a lock
                            // it holds.
                            this.GenerateSymbol = ConnectionTokenPaneSite.lineEnabled;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>Update the dependent objects.</summary>
        public override void NavigateActivator()
        {
            lock (this.containerInstance)
            {
                // All three messages are sent without comparing against earlier values, in the
                // order readside, illumination, status.
                this.SendReadsideLed();
                this.SendIlluminationLed();
                this.SendStatus();
            }
        }

        /// <summary>
        /// Sets the state of the TB3 LED status.
        /// </summary>
        /// <param name="ledStatus">The LED status to show.</param>
        public void BatchBuildRegistry(LedStatus ledStatus)
        {
            // LedStatus values not listed here leave the status unchanged. For example,
            // NativeOverrun sets status 3 and sends packet 26 only if the status was not already
            // 3.
            switch (ledStatus)
            {
                default:
                    break;

                case LedStatus.NativeUnlicencedFail:
                    this.ReplacePage = urlList;
                    break;

                case LedStatus.LedRedFlash1Hz:
                    this.ReplacePage = colorInstance;
                    break;

                case LedStatus.NativeUpdateServerConnectFail:
                    this.ReplacePage = currentOptions;
                    break;

                case LedStatus.NativeOverrun:
                    this.ReplacePage = activeSession;
                    break;
            }
        }

        private void SendStatus()
        {
            // Packet 26 carries userDataAvailable as a byte, followed by the status byte.
            var sendData = USBUtils.StubSitePaneSite.ShowDockingPane((byte)26);
            sendData.CloseSelection((byte)this.userDataAvailable);
            sendData.CloseSelection(this.status);
            sendData.SearchPackage();
            this.idInstance.NavigateAddin(this.ExtractPartition(26), sendData, false);
        }

        private void SendIlluminationLed()
        {
            var sendData = USBUtils.StubSitePaneSite.ShowDockingPane((byte)25);
            sendData.CloseSelection((byte)this.userDataAvailable);
            // The illumination value goes out as the 16-bit LED id. For example, the red backlight
            // entry (1, 0, 0) gives 0xF000 | 1 = 0xF001.
            sendData.UpdateMethod((ushort)this.illuminationLed.CloseConfig());
            sendData.SearchPackage();
            this.idInstance.NavigateAddin(this.ExtractPartition(25), sendData, false);
        }

        private void SendReadsideLed()
        {
            // Packet 24 has the same layout as packet 25 but carries the readside LED id. For
            // example, readside red gives 0xF00F.
            var sendData =  USBUtils.StubSitePaneSite.ShowDockingPane(24);
            sendData.CloseSelection((byte)this.userDataAvailable);
            sendData.UpdateMethod((ushort)this.readsideLed.CloseConfig());
            sendData.SearchPackage();
            this.idInstance.NavigateAddin(this.ExtractPartition(24), sendData, false);
        }
    }
}
