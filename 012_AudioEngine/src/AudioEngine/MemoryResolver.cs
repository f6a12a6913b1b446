/*
 * Holds the settings of a two-input stereo ident generator addin: an on/off flag, an ident type, a
 * gain, a generate flag, two input routes and two connections. The constructor passes 7906 and
 * MemoryCollection.wrapperHeader to the base, then resets the state with DisposeSymbol. Setters
 * store their value under a lock on categoryID and send it with their own number (7904 to 7914).
 * HideNetwork packs everything into one 7900 message. AddView reports each value with the odd
 * number just above its setter's.
 */
using PRIRORA.NetworkTypes;

/*
    Stereo Ident Gen addin
 */

namespace AudioEngine
{
    public class MemoryResolver : ResourceLoader, MenuItemAttribute
    {
        /// <summary>
        /// Cast to int and stored in commandConnections by DeployPackage; -1 matches the value
        /// DisposeSymbol uses to reset each connection.
        /// </summary>
        public enum VectorScope
        {
            urlList = -1,
            cancelInitialized = 0,
            parentVersion = 1
        }

        public MemoryResolver(BuilderOptions options, int index) : base(options, index, 7906, (int) MemoryCollection.wrapperHeader)
        {
            DisposeSymbol();
        }

        /// <summary>
        /// Sealed because the constructor calls it, so a subclass override cannot run before the
        /// subclass constructor has.
        /// </summary>
        public sealed override void DisposeSymbol()
        {
            userDataInitialized[0] = (int) MemoryCollection.cancelInitialized;
            userDataInitialized[1] = (int) MemoryCollection.cancelInitialized;

            inState = false;
            gain = 0;
            generate = false;
            identType = 0;

            commandConnections[0] = -1;
            commandConnections[1] = -1;
        }

        public override void HideNetwork(BuilderOptions options)
        {
            lock (categoryID)
            {
                ConfigQueue message = ConfigQueue.UnregisterEditor(7900, 128);

                // The write sequence is the message layout: SaveDialog, userDataID, inState, both
                // routes, identType as an int, gain, generate, then both connections. It differs
                // from AddView's order, so each must be changed on its own.
                message.RebuildImage((uint) SaveDialog);
                message.QuoteOptions(userDataID);
                message.QuoteOptions(inState);
                message.RebuildImage((uint) userDataInitialized[0]);
                message.RebuildImage((uint) userDataInitialized[1]);
                message.DisconnectDialog((int) identType);
                message.CheckMenuItem(gain);
                message.QuoteOptions(generate);
                message.DisconnectDialog(commandConnections[0]);
                message.DisconnectDialog(commandConnections[1]);

                options.DeleteToolbox(message, false);
            }
        }

        public bool FindToolbar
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
                    DisposeToolbar(7904, inState);
                }
            }
        }

        public StereoIdentType DetachActivator
        {
            get
            {
                return identType;
            }
            set
            {
                lock (categoryID)
                {
                    identType = value;
                    OrderDisk(7908, (int) identType);
                }
            }
        }

        public float UpdateNode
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
                    ReplaceRegistry(7910, gain);
                }
            }
        }

        public bool FreeStub
        {
            get
            {
                return generate;
            }
            set
            {
                lock (categoryID)
                {
                    generate = value;
                    DisposeToolbar(7912, generate);
                }
            }
        }

        /// <summary>
        /// Needs at least two entries. Only the first two are copied, and both are sent together
        /// with 7914.
        /// </summary>
        public void DeployPackage(VectorScope[] connections)
        {
            lock (categoryID)
            {
                commandConnections[0] = (int) connections[0];
                commandConnections[1] = (int) connections[1];
                
                NavigateProject(7914, commandConnections);
            }
        }

        public override bool AddView(EditorConverter converter)
        {
            // Because & does not short-circuit, all seven calls run even after one returns false.
            // The two route entries share 7907 and are told apart by index 0 and 1.
            bool result;
            result  = DisableAddin(converter, 7903, "Stereo Ident Gen used", userDataID);
            result &= DisableAddin(converter, 7905, "Stereo Ident Gen inState", inState);
            result &= CopyConnection(converter, 7907, "Stereo Ident Gen inputRoute[0] ", 0, 0, userDataInitialized[0]);
            result &= CopyConnection(converter, 7907, "Stereo Ident Gen inputRoute[1] ", 1, 1, userDataInitialized[1]);
            result &= CopyFunction(converter, 7909, "Stereo Ident Gen identType", (int) identType);
            result &= QuoteStub(converter, 7911, "Stereo Ident Gen gain", gain);
            result &= DisableAddin(converter, 7913, "Stereo Ident Gen generate", generate);
            return result;
        }
        
        private bool inState;
        private StereoIdentType identType;
        private float gain;
        private bool generate;

        private readonly int[] commandConnections = new int[2];
    }
}
