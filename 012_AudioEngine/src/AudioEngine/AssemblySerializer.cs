/*
 * Holds the FENLEDEX meter settings in private fields. The constructor sets two fixed IDs and
 * calls DisposeSymbol for defaults. InsertToolbar and the write-only setters each change and send
 * one setting, HideNetwork sends them all in message 4100, and AddView checks them against an
 * EditorConverter. Each single-setting message uses an even ID and AddView checks that setting
 * under the next odd one; for example, the sample rate is sent as 4118 and checked as 4119. Keep
 * both numbers in step when adding or moving a setting.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using Options;
using PRIRORA.Assigner;
using PRIRORA.TalbeVik;
using Status;

namespace AudioEngine
{
    /// <summary>
    /// Editor for the FENLEDEX meter processor; each setter stores the value under the lock and then
    /// sends it on its own message ID, and HideNetwork sends the whole state as one snapshot.
    /// </summary>
    public class AssemblySerializer : ConnectionEditor, MenuItemAttribute, NetworkTable
    {
        /// <summary>
        /// Value DisposeSymbol gives to timerInitialized, the field AddView labels as the meter
        /// sample rate.
        /// </summary>
        public const double colorDisposed = 99999;

        // interface with host
        private readonly int variableCollection;
        /// <summary>
        /// Fixed base from MemoryCollection.valuesID that SplitContext offsets by SaveDialog. The
        /// variableCollection field above, set to 4106, is the ID InsertToolbar sends the route on,
        /// one below the 4107 that AddView checks it under.
        /// </summary>
        private readonly int userDataCollection;
        /// <summary>
        /// Input route, the only setting set through InsertToolbar and read back through
        /// ReplaceActivity.
        /// </summary>
        private int userDataInitialized;
        /// <summary>
        /// By AddView's labels: this is inState, then timerInitialized is sample rate, childSession
        /// tWeight, rootPath fWeight, generatorCache calibMode, userDataMap autoCalib, rootManager
        /// autoCalibLevel, outputID micSensitivity and firstId sensitivityCalibGain.
        /// </summary>
        private bool containerCollection;
        private double timerInitialized;
        private int childSession;
        private int rootPath;
        private int generatorCache;
        private bool userDataMap;
        private float rootManager;
        private float outputID;
        private float firstId;

        /// <summary>
        /// Gives the base two ContextProviders numbered 12 and 13, both built with the same
        /// cancelInitialized, then fills every setting through DisposeSymbol.
        /// </summary>
        public AssemblySerializer(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, new List<ContextProvider>(2)
                                                   {
                                                       new ContextProvider(12, cancelInitialized),
                                                       new ContextProvider(13, cancelInitialized)
                                                   })
        {
            variableCollection = 4106;
            userDataCollection = MemoryCollection.valuesID;
            DisposeSymbol();
        }

        /// <summary>
        /// Defaults: the route comes from MemoryCollection.cancelInitialized, both flags are off,
        /// the three int modes are 0, the three float gains are 1.0 and the sample rate is
        /// colorDisposed. It sends nothing, so the hardware sees the defaults only after
        /// HideNetwork. Being sealed, the constructor's call cannot reach a subclass override.
        /// </summary>
        public override sealed void DisposeSymbol()
        {
            userDataInitialized = MemoryCollection.cancelInitialized;
            containerCollection = false;
            timerInitialized = colorDisposed;
            childSession = 0;
            rootPath = 0;
            generatorCache = 0;
            userDataMap = false;
            rootManager = 1.0f;
            outputID = 1.0f;
            firstId = 1.0f;
        }

        public override void HideNetwork(BuilderOptions urlList)
        {
            // The lock keeps a setter from changing a field between two writes of the snapshot.
            lock (categoryID)
            {
                // The receiver reads by position: SaveDialog, userDataID, then the settings in
                // declaration order, each written with the method for its type. Reordering or
                // inserting a write changes the layout.
                ConfigQueue deliveryAutomation = ConfigQueue.UnregisterEditor(4100, 128);
                deliveryAutomation.DisconnectDialog(SaveDialog);
                deliveryAutomation.QuoteOptions(userDataID);
                deliveryAutomation.DisconnectDialog(userDataInitialized);
                deliveryAutomation.QuoteOptions(containerCollection);
                deliveryAutomation.ExtractBuilder(timerInitialized);
                deliveryAutomation.DisconnectDialog(childSession);
                deliveryAutomation.DisconnectDialog(rootPath);
                deliveryAutomation.DisconnectDialog(generatorCache);
                deliveryAutomation.QuoteOptions(userDataMap);
                deliveryAutomation.CheckMenuItem(rootManager);
                deliveryAutomation.CheckMenuItem(outputID);
                deliveryAutomation.CheckMenuItem(firstId);

                urlList.DeleteToolbox(deliveryAutomation, false);
            }
        }

        /// <summary>
        /// Both counts are 1 here; XmlFileDesigner, with a main and a sidechain input, returns 2
        /// for each.
        /// </summary>
        public override int AllocateActivator
        {
            get { return 1; }
        }
        public override int CopyVector
        {
            get { return 1; }
        }

        /// <summary>
        /// Write the first-stage filter state
        /// </summary>
        /// <param name="urlList"></param>
        /// <param name="cancelInitialized"></param>
        public override void InsertToolbar(int urlList, int cancelInitialized)
        {
            // The field is written and sent under the lock, so the value sent is the one stored.
            lock (categoryID)
            {
                this.userDataInitialized = cancelInitialized;
                OrderDisk(variableCollection, userDataInitialized);
            }
        }
        /// <summary>
        /// Read back the first-stage filter state
        /// </summary>
        /// <param name="urlList"></param>
        /// <returns></returns>
        public override int ReplaceActivity(int urlList)
        {
            // The index is ignored, so every index returns the one stored route.
            lock (categoryID) return this.userDataInitialized;
        }

        public override int SplitContext(int urlList)
        {
            // The argument is ignored; the result is the readonly base plus SaveDialog.
            return userDataCollection + SaveDialog;
        }




        /// <summary>
        /// Bools go out through DisposeToolbar, ints through OrderDisk, floats through
        /// ReplaceRegistry and the double sample rate through BuildComponent. A new setting needs
        /// the sender for its type and an unused even ID.
        /// </summary>
        public bool FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    containerCollection = value;
                    DisposeToolbar(4104, containerCollection);
                }
            }
        }
        /// <summary>
        /// As an explicit NetworkTable member, it can be set only through a NetworkTable reference.
        /// </summary>
        double NetworkTable.QuoteConnection
        {
            set
            {
                lock (categoryID)
                {
                    timerInitialized = value;
                    BuildComponent(4118, timerInitialized);
                }
            }
        }
        public int DisablePath
        {
            set
            {
                lock (categoryID)
                {
                    childSession = value;
                    OrderDisk(4108, childSession);
                }
            }
        }
        public int SortStream
        {
            set
            {
                lock (categoryID)
                {
                    rootPath = value;
                    OrderDisk(4110, rootPath);
                }
            }
        }
        public int ShowBuilder
        {
            set
            {
                lock (categoryID)
                {
                    generatorCache = value;
                    OrderDisk(4112, generatorCache);
                }
            }
        }
        public bool SelectConfig
        {
            set
            {
                lock (categoryID)
                {
                    userDataMap = value;
                    DisposeToolbar(4114, userDataMap);
                }
            }
        }
        public float AddToolbox
        {
            set
            {
                lock (categoryID)
                {
                    rootManager = value;
                    ReplaceRegistry(4116, rootManager);
                }
            }
        }
        public float DisposeTextFile
        {
            set
            {
                lock (categoryID)
                {
                    outputID = value;
                    ReplaceRegistry(4120, outputID);
                }
            }
        }
        public float ShowConnection
        {
            set
            {
                lock (categoryID)
                {
                    firstId = value;
                    ReplaceRegistry(4122, firstId);
                }
            }
        }



        public override bool AddView(EditorConverter urlList)
        {
            // Each check runs only while all earlier ones returned true, so the result is true
            // only if every check passes. The checks follow the snapshot's field order.
            bool localMenuItem = true;
            localMenuItem = localMenuItem && DisableAddin(urlList, 4103, "FENLEDEX Meter used", userDataID);
            localMenuItem = localMenuItem && CopyFunction(urlList, 4107, "FENLEDEX Meter input route", userDataInitialized);
            localMenuItem = localMenuItem && DisableAddin(urlList, 4105, "FENLEDEX Meter inState", containerCollection);
            localMenuItem = localMenuItem && AddAssistant(urlList, 4119, "FENLEDEX Meter sample rate", timerInitialized);
            localMenuItem = localMenuItem && CopyFunction(urlList, 4109, "FENLEDEX Meter tWeight", childSession);
            localMenuItem = localMenuItem && CopyFunction(urlList, 4111, "FENLEDEX Meter fWeight", rootPath);
            localMenuItem = localMenuItem && CopyFunction(urlList, 4113, "FENLEDEX Meter calibMode", generatorCache);
            localMenuItem = localMenuItem && DisableAddin(urlList, 4115, "FENLEDEX Meter autoCalib", userDataMap);
            localMenuItem = localMenuItem && QuoteStub(urlList, 4117, "FENLEDEX Meter autoCalibLevel", rootManager);
            localMenuItem = localMenuItem && QuoteStub(urlList, 4121, "FENLEDEX Meter micSensitivity", outputID);
            localMenuItem = localMenuItem && QuoteStub(urlList, 4123, "FENLEDEX Meter sensitivityCalibGain", firstId);
            return localMenuItem;
        }
    }
}
