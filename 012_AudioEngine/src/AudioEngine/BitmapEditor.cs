using System;
using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Generator module
    /// </summary>
    public class BitmapEditor : NodeService, DirectoryHelper, MenuItemAttribute
    {

        /// <summary>
        /// Construct this module
        /// </summary>
        /// <param name="config">Config</param>
        /// <param name="consumer">Consumer</param>
        public BitmapEditor(BuilderOptions config, Int32 consumer)
            : base(config, consumer, 1114, MemoryCollection.parentVersion)
        {
            // initialise fields
            DisposeSymbol();
        }

        /// <summary>
        /// In state
        /// </summary>
        private Boolean inState;

        /// <summary>
        /// Function
        /// </summary>
        private GeneratorFunction function;

        /// <summary>
        /// Gain
        /// </summary>
        private Single gain;

        /// <summary>
        /// Tone fequency
        /// </summary>
        private UInt32 toneFrequency;
        
        /// <summary>
        /// Reset all editable fields to their default values as defined by the Blacklight help file
        /// </summary>
        public override sealed void DisposeSymbol()
        {
            // Unlike the reverb, the route goes into the message as an editable field, after the
            // in state.
            userDataInitialized = MemoryCollection.cancelInitialized;
            inState = true;
            function = GeneratorFunction.off;
            gain = 0.0f;
            toneFrequency = 1;
        }

        /// <summary>
        /// Send UDP message from editable fields
        /// </summary>
        /// <param name="destination">Destination address of message</param>
        public override void HideNetwork(BuilderOptions destination)
        {
            lock (categoryID)
            {
                // load a message with new values
                ConfigQueue recMessage = ConfigQueue.UnregisterEditor(1100, 128);

                // Write unchanging parameters
                recMessage.RebuildImage((UInt32)SaveDialog);
                recMessage.QuoteOptions(userDataID);

                // Write editable parameters
                recMessage.QuoteOptions(inState);
                recMessage.RebuildImage((UInt32)userDataInitialized);
                // The enum is sent as its unsigned value, so the order of GeneratorFunction
                // members is part of the message format.
                recMessage.RebuildImage((UInt32)function);
                recMessage.CheckMenuItem(gain);
                // The default tone frequency is 1, not 0.
                recMessage.RebuildImage(toneFrequency);

                // send message to mostcontrol via device module
                destination.DeleteToolbox(recMessage, false);
            }
        }

        #region MenuItemAttribute Members

        /// <summary>
        /// The getter returns the local copy, which only changes through this setter or a reset.
        /// </summary>
        public Boolean FindToolbar
        {
            get
            {
                return inState;

            }
            set
            {
                lock (categoryID)
                {
                    inState = value;
                    DisposeToolbar(1104, inState);
                }
            }
        }

        #endregion

        #region GeneratorParameters Members

        /// <summary>
        /// SetFunction access method
        /// </summary>
        /// <value>Generator function</value>
        public GeneratorFunction RegisterStub
        {
            get
            {
                return function;
            }
            set
            {
                lock (categoryID)
                {
                    function = value;
                    // Like every setter here, the value goes out at once under id 1108; AddView
                    // reports the same field under 1109.
                    DisableCommand(1108, (UInt32)function);
                }
            }
        }

        /// <summary>
        /// Set gain
        /// </summary>
        public Single UpdateNode
        {
            get
            {
                return gain;
            }
            set
            {
                lock (categoryID)
                {
                    gain = value;
                    ReplaceRegistry(1110, gain);
                }
            }
        }

        /// <summary>
        /// Set tone frequency
        /// </summary>
        public UInt32 DeleteContext
        {
            get
            {
                return toneFrequency;
            }
            set
            {
                lock (categoryID)
                {
                    toneFrequency = value;
                    DisableCommand(1112, toneFrequency);
                }
            }
        }

        #endregion

        #region ConfigStub Members

        /// <summary>
        /// Send UDP message to configure the framework
        /// </summary>
        /// <param name="destination">Message destination address</param>
        /// <returns>Boolean indicating writing config successfully</returns>
        public override Boolean AddView(EditorConverter destination)
        {
            // load a message with current values
            Boolean requestSent = DisableAddin(destination, 1103, "Generator used", RegisterIcon);
            // A failure clears the result without skipping the remaining writes.
            requestSent = !DisableAddin(destination, 1105, "Generator inState", inState) ? false : requestSent;
            requestSent = !QuoteAspect(destination, 1115,
                                        "Generator input route", (UInt32)userDataInitialized) ? false : requestSent;
            requestSent = !QuoteAspect(destination, 1109,
                                        "Generator function", (UInt32)function) ? false : requestSent;
            requestSent = !QuoteStub(destination, 1111,
                                         "Generator gain", gain) ? false : requestSent;
            requestSent = !QuoteAspect(destination, 1113,
                                        "Generator tone frequency", toneFrequency) ? false : requestSent;

            // return boolean indicating all updated
            return requestSent;
        }

        #endregion

    }

}
