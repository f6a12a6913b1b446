/*
 * Holds the parameter blocks for several processing sections: a studio monitor section, a group
 * dynamics section, two fixed-kind template scopes, a settings holder shared between live and
 * serialized use, a six-channel test generator and an oscillator with a bandpass filter. Each
 * block keeps its values in private fields. Each property setter takes the categoryID lock, stores
 * the value and forwards it with a numeric id through inherited helpers: ReplaceRegistry for
 * floats, DisposeToolbar for bools and DeployProcess for routes. HideNetwork writes the whole
 * state, in a fixed field order, into a buffer from ConfigQueue.UnregisterEditor and passes it to
 * BuilderOptions.DeleteToolbox. AddView runs a labelled check for every field, and constructors
 * call DisposeSymbol to load defaults.
 */
using System.ComponentModel;
using DspIO;
using PRIRORA.IODevice;
using DSP.Plugins;
using DSP.Rules;

namespace AudioEngine
{
    /// <summary>
    /// Monitor section state: five input routes, four float levels (solo, talkback, talkback dim,
    /// operator), three on/off switches and a three-way value set by CloseOutline. Every setter
    /// here uses an even id from 7502 to 7518, and AddView checks the same field under the next odd
    /// id.
    /// </summary>
    public class PageOptions : PathLayout
    {
        /// <summary>
        /// NodeQueue members run from 0 to 4, so userDataID is 4 and nextId is 5. That value sizes
        /// the route array and is what AllocateActivator reports.
        /// </summary>
        const int nextId = (int)NodeQueue.userDataID + 1;
        /// <summary>
        /// One route value per NodeQueue slot, indexed by InsertToolbar. DisposeSymbol resets every
        /// slot to MemoryCollection.cancelInitialized.
        /// </summary>
        private readonly int[] userDataInitialized = new int[nextId];
        /// <summary>
        /// The four float fields back CloneAction, NavigateConnection, DetachConfig and
        /// CloseToolbar, in that order. The three bool fields below back CopyRegistry, RemoveBitmap
        /// and ViewServer.
        /// </summary>
        private float audibleHandle;
        private float addressInitialized;
        private float sessionInstance;
        private float categoryCount;
        private bool audibleConnection;
        private bool generatorInitialized;
        private bool timerMap;
        /// <summary>
        /// Holds the three-way choice made by CloseOutline. It is stored as an enum and sent and
        /// serialized as its int value.
        /// </summary>
        private OutlineInfo valuesSet;

        public PageOptions(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized)
        {
            // Loads the defaults, including the -20 dim level that a zero-initialized field would
            // not have. DisposeSymbol is sealed, so no further subclass override can run here
            // before that subclass's own constructor.
            DisposeSymbol();
        }

        public sealed override void DisposeSymbol()
        {
            // Resets every route slot, not only the ones InsertToolbar has touched.
            for (var parentVersion = 0; parentVersion < userDataInitialized.Length; ++parentVersion)
            {
                userDataInitialized[parentVersion] = MemoryCollection.cancelInitialized;
            }

            audibleHandle = 0;
            addressInitialized = 0;
            // These resets match the DefaultValue attributes on the properties below (0, 0, -20, 0
            // and false), so a designer reset and DisposeSymbol agree. Keep both in step when
            // changing a default.
            sessionInstance = -20;
            categoryCount = 0;
            audibleConnection = false;
            generatorInitialized = false;
            timerMap = false;
            valuesSet = OutlineInfo.urlList;
        }

        public override int CopyVector => 1;

        /// <summary>
        /// Reports 5, the length of the route array that InsertToolbar indexes.
        /// </summary>
        public override int AllocateActivator => nextId;

        public override int SplitContext(int urlList)
        {
            // Result is MemoryCollection.variableHandle offset by the inherited childUrl.
            return MemoryCollection.variableHandle + childUrl;
        }

        public override void HideNetwork(BuilderOptions urlList)
        {
            // Takes the same lock as every setter, so the snapshot cannot mix old and new values
            // of a field that is being written.
            lock (categoryID)
            {
                // Buffer layout: SaveDialog, the five routes as ints, the four levels, the three
                // switches, and then the three-way value as an int. Any change to this order
                // changes the layout of the buffer.
                var stateRef = ConfigQueue.UnregisterEditor(7500, 128);

                stateRef.DisconnectDialog(SaveDialog);

                foreach (var id in userDataInitialized)
                {
                    stateRef.DisconnectDialog(id);
                }

                stateRef.CheckMenuItem(audibleHandle);
                stateRef.CheckMenuItem(addressInitialized);
                stateRef.CheckMenuItem(sessionInstance);
                stateRef.CheckMenuItem(categoryCount);
                stateRef.QuoteOptions(audibleConnection);
                stateRef.QuoteOptions(generatorInitialized);
                stateRef.QuoteOptions(timerMap);
                stateRef.DisconnectDialog((int)valuesSet);
                urlList.DeleteToolbox(stateRef, false); // Not nested in a block
            }
        }

        /// <summary>
        /// urlList is the route index, from 0 to 4; any other index throws IndexOutOfRangeException
        /// before anything is forwarded. The value is stored first, and the stored slot is then
        /// sent under id 7502.
        /// </summary>
        public override void InsertToolbar(int urlList, int cancelInitialized)
        {
            lock (categoryID)
            {
                userDataInitialized[urlList] = cancelInitialized;
                DeployProcess(7502, urlList, userDataInitialized[urlList]);
            }
        }

        [Category("Solo")]
        [DisplayName("Level")]
        [Description("Solo level")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(0f)]
        public float CloneAction
        {
            set
            {
                // Storing and forwarding under the lock keeps HideNetwork from writing a field
                // that has not yet been forwarded.
                lock (categoryID)
                {
                    audibleHandle = value;
                    ReplaceRegistry(7504, audibleHandle);
                }
            }
            get => audibleHandle;
        }


        [Category("Mix")]
        [DisplayName("TB Level")]
        [Description("The talkback level")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(0f)]
        public float NavigateConnection
        {
            set
            {
                lock (categoryID)
                {
                    addressInitialized = value;
                    ReplaceRegistry(7506, addressInitialized);
                }
            }
            get => addressInitialized;
        }

        [Category("Mix")]
        [DisplayName("TB Dim")]
        [Description("The talkback dim-on-actuate level")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(-20f)]
        public float DetachConfig
        {
            set
            {
                lock (categoryID)
                {
                    sessionInstance = value;
                    ReplaceRegistry(7508, sessionInstance);
                }

            }
            get => sessionInstance;
        }
        [Category("Mix")]
        [DisplayName("Op Level")]
        [Description("The operator monitor level")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(0f)]
        public float CloseToolbar
        {
            set
            {
                lock (categoryID)
                {
                    categoryCount = value;
                    ReplaceRegistry(7510, categoryCount);
                }

            }
            get => categoryCount;
        }
        [Category("Solo")]
        [DisplayName("On")]
        [Description("Turn on the solo. This mutes all other outputs")]
        [DefaultValue(false)]
        public bool CopyRegistry
        {
            set
            {
                lock (categoryID)
                {
                    audibleConnection = value;
                    // Bool properties forward through DisposeToolbar, while float properties use
                    // ReplaceRegistry.
                    DisposeToolbar(7512, audibleConnection);
                }
            }
            get => audibleConnection;
        }

        [Category("Mix")]
        [DisplayName("TB On")]
        [Description("Turn on the talkback")]
        [DefaultValue(false)]
        public bool RemoveBitmap
        {
            set
            {
                lock (categoryID)
                {
                    generatorInitialized = value;
                    DisposeToolbar(7514, generatorInitialized);
                }
            }
            get => generatorInitialized;
        }

        [Category("Mix")]
        [DisplayName("TB Non Op On")]
        [Description("Turn on the talkback being sent to non-operator monitors")]
        [DefaultValue(false)]
        public bool ViewServer
        {
            set
            {
                lock (categoryID)
                {
                    timerMap = value;
                    DisposeToolbar(7516, timerMap);
                }
            }
            get => timerMap;
        }

        /// <summary>
        /// Maps the two flags onto OutlineInfo: urlList false gives OutlineInfo.urlList (0)
        /// whatever cancelInitialized is; true with true gives cancelInitialized (1); true with
        /// false gives parentVersion (2). For example, CloseOutline(true, false) stores 2 and sends
        /// 2 under id 7518.
        /// </summary>
        public void CloseOutline(bool urlList, bool cancelInitialized)
        {
            lock (categoryID)
            {
                valuesSet = urlList ? (cancelInitialized ? OutlineInfo.cancelInitialized: OutlineInfo.parentVersion) : OutlineInfo.urlList;
                OrderDisk(7518, (int)valuesSet);
            }
        }

        /// <summary>
        /// Every check runs even after one fails, because pass is only cleared and never returned
        /// early. The result is true only if all fourteen checks succeed.
        /// </summary>
        public override bool AddView(EditorConverter urlList)
        {
            int parentVersion;
            var pass = true;
            // All five routes share id 7503. The index is passed twice, along with the stored
            // route value.
            for (parentVersion = 0; parentVersion < userDataInitialized.Length; ++parentVersion)
            {
                if (
                    !CopyConnection(urlList, 7503, "studio monitor input route", parentVersion, parentVersion,
                        userDataInitialized[parentVersion])) pass = false;
            }
            if (!QuoteStub(urlList, 7505, "studio monitor solo level", audibleHandle)) pass = false;
            if (!QuoteStub(urlList, 7507, "studio monitor tb level", addressInitialized)) pass = false;
            if (!QuoteStub(urlList, 7509, "studio monitor tb dim", sessionInstance)) pass = false;
            if (!QuoteStub(urlList, 7511, "studio monitor op level", categoryCount)) pass = false;
            if (!DisableAddin(urlList, 7513, "studio monitor solo on", audibleConnection)) pass = false;
            if (!DisableAddin(urlList, 7515, "studio monitor solo on", generatorInitialized)) pass = false;
            if (!DisableAddin(urlList, 7517, "studio monitor solo on", timerMap)) pass = false;
            if (!CopyFunction(urlList, 7519, "studio monitor solo on", (int)valuesSet)) pass = false;
            return pass;
        }

        public enum BitmapToken
        {
            urlList,
        }
        /// <summary>
        /// The last member sets the route array length through nextId. Adding a member before
        /// userDataID grows the array, and with it the serialized buffer.
        /// </summary>
        public enum NodeQueue
        {
            urlList,
            cancelInitialized,
            parentVersion,
            childUrl,
            userDataID,
        }

        /// <summary>
        /// Member order fixes the ints that CloseOutline sends and HideNetwork serializes.
        /// </summary>
        private enum OutlineInfo
        {
            urlList,
            cancelInitialized,
            parentVersion
        }
    }
    /// <summary>
    /// Abstract base that passes its four constructor arguments straight to NodeService. Derived
    /// classes must supply a double UpdateNode property.
    /// </summary>
    public abstract class MenuSet : NodeService
    {
        protected MenuSet(BuilderOptions urlList, int cancelInitialized, int parentVersion, int childUrl) : base(urlList, cancelInitialized, parentVersion, childUrl)
        {
        }
        public abstract double UpdateNode { set; get; }
    }

    /// <summary>
    /// Group dynamics state: slave depth, attack and release floats. Setters use ids 7314, 7316 and
    /// 7318, and AddView checks each under the next odd id.
    /// </summary>
    public class FileToken : PathLayout
    {
        private float namesEnabled;
        private float propStoreAvailable;
        private float versionLength;


        public FileToken(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized)
        {
            DisposeSymbol();
        }

        public sealed override void DisposeSymbol()
        {
            namesEnabled = 0;
            propStoreAvailable = 10;
            // Match the DefaultValue attributes of CheckConnection (10) and ViewDockingPane (50).
            versionLength = 50;
        }

        /// <summary>
        /// Both report zero, unlike the monitor and generator blocks, which report their route
        /// counts.
        /// </summary>
        public override int CopyVector => 0;

        public override int AllocateActivator => 0;

        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                // Buffer layout: SaveDialog, then depth, attack and release, in that order.
                var stateRef = ConfigQueue.UnregisterEditor(7301, 128);

                stateRef.DisconnectDialog(SaveDialog);

                stateRef.CheckMenuItem(namesEnabled);
                stateRef.CheckMenuItem(propStoreAvailable);
                stateRef.CheckMenuItem(versionLength);
                urlList.DeleteToolbox(stateRef, false); // Not nested in a block
            }
        }

        [Category("Group")]
        [DisplayName("Slave Depth")]
        [Description("The maximum gain reduction applied (leveller, gate or compressor) to a slave avatar")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(0)]
        public float BuildCommand
        {
            set
            {
                lock (categoryID)
                {
                    namesEnabled = value;
                    ReplaceRegistry(7314, namesEnabled);
                }
            }
            get => namesEnabled;
        }

        [Category("Group")]
        [DisplayName("Attack")]
        [Description("The compressor and gate attack")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(10f)]
        public float CheckConnection
        {
            set
            {
                lock (categoryID)
                {
                    propStoreAvailable = value;
                    ReplaceRegistry(7316, propStoreAvailable);
                }
            }
            get => propStoreAvailable;
        }

        [Category("Group")]
        [DisplayName("Release")]
        [Description("The compressor and gate release")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(50f)]
        public float ViewDockingPane
        {
            set
            {
                lock (categoryID)
                {
                    versionLength = value;
                    ReplaceRegistry(7318, versionLength);
                }
            }
            get => versionLength;
        }

        public override bool AddView(EditorConverter urlList)
        {
            // pass starts as the result of the first check. Each later failure clears it, and all
            // three checks always run.
            var pass = QuoteStub(urlList, 7315, "AutoMix group slave depth", namesEnabled);
            if (!QuoteStub(urlList, 7317, "AutoMix group attack", propStoreAvailable)) pass = false;
            if (!QuoteStub(urlList, 7319, "AutoMix group release", versionLength)) pass = false;
            return pass;
        }
    }
    /// <summary>
    /// Differs from AssistantResolver only in the third base argument: 1 here, 2 there.
    /// </summary>
    public class StreamFactory : TemplateScope
    {
        public StreamFactory(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, 1)
        {
        }
    }
    public class AssistantResolver : TemplateScope
    {
        public AssistantResolver(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, 2)
        {
        }
    }

    // This class is shared serialized/live
    public class PageSite
    {
        // Non-live
        private readonly TemplateScope urlList;

        // Live
        private bool cancelInitialized;
        /// <summary>
        /// The live fields are written only through the out parameters in the setters below, or by
        /// SplitStore.
        /// </summary>
        private bool parentVersion;
        private TeltanexSettings childUrl;

        private float userDataID;
        private float categoryID, keywordsCount, queryCache, containerCollection;

        /// <summary>
        /// Keeps the scope that every setter forwards to. The reference is readonly, so it is fixed
        /// for the life of the object.
        /// </summary>
        public PageSite(TemplateScope urlList)
        {
            this.urlList = urlList;
        }


        /// <summary>
        /// Sets the live defaults directly, without going through the scope, so none of these
        /// values is forwarded.
        /// </summary>
        internal void SplitStore()
        {
            cancelInitialized = false;
            parentVersion = true;
            childUrl = TeltanexSettings.lineList;
            userDataID = 1000;
            categoryID = 1;
            keywordsCount = -60;
            queryCache = 0;
            containerCollection = 1;
        }
        // Serialized
        public bool DisconnectDialog
        {
            // The setter never assigns value itself. SortToolbox gets the FileCollection key and
            // value and must assign cancelInitialized through out, so the getter returns whatever
            // SortToolbox stored.
            set => urlList.SortToolbox(FileCollection.previousId, value, out cancelInitialized);
            get => cancelInitialized;
        }


        public bool SortForm
        {
            set => urlList.SortToolbox(FileCollection.propStoreID, value, out parentVersion);
            get => parentVersion;
        }


        public TeltanexSettings LoadWindow
        {
            // The enum-valued setting uses RemoveDockingPane, the same key-value-out pattern as
            // the bools.
            set => urlList.RemoveDockingPane(FileCollection.dataInstance, value, out childUrl);
            get => childUrl;
        }
        public float QuoteSymbol
        {
            // Every float setting goes through SelectFunction, each with its own FileCollection
            // key, and reads back the value written through out.
            set => urlList.SelectFunction(FileCollection.valuesID, value, out userDataID);
            get => userDataID;
        }
        public float RebuildImage
        {
            set => urlList.SelectFunction(FileCollection.valuesInstance, value, out categoryID);
            get => categoryID;
        }

        public float ResolveDockingPane
        {
            set => urlList.SelectFunction(FileCollection.rootVariable, value, out keywordsCount);
            get => keywordsCount;
        }

        public float CheckMenuItem
        {
            set => urlList.SelectFunction(FileCollection.namesCount, value, out queryCache);
            get => queryCache;

        }

        public float HideMethod
        {
            set => urlList.SelectFunction(FileCollection.previousCaption, value, out containerCollection);
            get => containerCollection;

        }

    }

    /// <summary>
    /// Six-channel generator state: an input route per channel, an output assignment per channel, a
    /// gain, three generate-mode switches, a loop switch, and a flag that is not serialized and
    /// raises previousId when it changes.
    /// </summary>
    public class EditorContext : ConnectionEditor, MenuItemAttribute, BitmapCollection
    {
        /// <summary>
        /// Sizes both per-channel arrays and every channel loop, and scales the offset in
        /// SplitContext.
        /// </summary>
        public const int lastVariable = 6;
        /// <summary>
        /// Per-channel output assignment taken from PluginConverter values in DeployPackage. -1
        /// equals PluginConverter.urlList.
        /// </summary>
        private readonly int[] uriID = new int[lastVariable];
        /// <summary>
        /// Per-channel input route, set through InsertToolbar and read through ReplaceActivity.
        /// </summary>
        private readonly int[] queryCache = new int[lastVariable];
        /// <summary>
        /// Backing field for the explicit BitmapCollection.DeployMethod. It is not serialized, and
        /// DisposeSymbol does not reset it.
        /// </summary>
        private bool queryCollection;
        private bool containerCollection;
        private float timerCache;
        private bool versionInitialized;
        private bool queryInstance;
        private bool outputInitialized;
        private bool managerToken;

        /// <summary>
        /// The base also receives a new ContextProvider built from TeltanexContext.lastAssistant
        /// and the same cancelInitialized argument.
        /// </summary>
        public EditorContext(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, new ContextProvider(TeltanexContext.lastAssistant, cancelInitialized))
        {
            // Call DisposeSymbol to set non zero / non false default values
            DisposeSymbol();
        }

        public override int AllocateActivator => lastVariable;

        public override int CopyVector => lastVariable;
        public sealed override void DisposeSymbol()
        {

            containerCollection = false;

            for (var i = 0; i < lastVariable; i++)
            {
                queryCache[i] = MemoryCollection.cancelInitialized;
                // Every output assignment starts at -1, while every input route starts at
                // MemoryCollection.cancelInitialized.
                uriID[i] = -1;
            }
            timerCache = 1;
            versionInitialized = false;
            queryInstance = false;
            outputInitialized = false;
            managerToken = false;
        }

        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                // Buffer layout: SaveDialog as uint, the two bools userDataID and
                // containerCollection, six routes as uint, gain, four mode bools, and then six
                // output assignments as int.
                var stateRef = ConfigQueue.UnregisterEditor(7800, 128);

                stateRef.RebuildImage((uint)SaveDialog);
                stateRef.QuoteOptions(userDataID);
                stateRef.QuoteOptions(containerCollection);
                for (var i = 0; i < lastVariable; ++i)
                {
                    stateRef.RebuildImage((uint)queryCache[i]);
                }
                stateRef.CheckMenuItem(timerCache);
                stateRef.QuoteOptions(versionInitialized);
                stateRef.QuoteOptions(queryInstance);
                stateRef.QuoteOptions(outputInitialized);
                stateRef.QuoteOptions(managerToken);

                for (var i = 0; i < lastVariable; ++i)
                {
                    stateRef.DisconnectDialog(uriID[i]);
                }
                urlList.DeleteToolbox(stateRef, false); // Not nested in a block
            }
        }

        /// <summary>
        /// urlList must be a channel from 0 to 5, or the array access throws before id 7806 is
        /// sent.
        /// </summary>
        public override void InsertToolbar(int urlList, int cancelInitialized)
        {
            lock (categoryID)
            {
                queryCache[urlList] = cancelInitialized;
                DeployProcess(7806, urlList, queryCache[urlList]);
            }
        }

        /// <summary>
        /// Reads under the lock so that a route written by InsertToolbar is never read halfway
        /// through that call.
        /// </summary>
        public override int ReplaceActivity(int urlList)
        {
            lock (categoryID)
            {
                return queryCache[urlList];
            }
        }
        public override int SplitContext(int urlList)
        {
            // Gives each instance a block of six consecutive values. For example, with SaveDialog
            // 2 and channel 3 the result is MemoryCollection.currentOptions + 12 + 3.
            return MemoryCollection.currentOptions + lastVariable * SaveDialog + urlList;
        }

        // Non serialized
        bool BitmapCollection.DeployMethod { set
            {
                // Writing the current value again returns early, so previousId fires only on a
                // real change. It fires after the field is updated, so handlers read the new
                // value. Unlike the serialized setters, this one takes no lock.
                if (queryCollection == value) return;
                queryCollection = value;
                previousId?.Invoke();
            } }

        /// <summary>
        /// Public read-only view of the same flag. Writes go only through the BitmapCollection
        /// interface.
        /// </summary>
        public bool DeployMethod => queryCollection;

        public event System.Action previousId;

        // Serialized
        public bool FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    // Stored in the same field that DisposeSymbol clears and HideNetwork writes as
                    // the second bool.
                    containerCollection = value;
                    DisposeToolbar(7804, containerCollection);
                }
            }
        }

        public float UpdateNode
        {
            set
            {
                lock (categoryID)
                {
                    timerCache = value;
                    ReplaceRegistry(7808, timerCache);
                }
            }
            get => timerCache;
        }

        public bool ReplaceCondition
        {
            set
            {
                lock (categoryID)
                {
                    versionInitialized = value;
                    DisposeToolbar(7810, versionInitialized);
                }
            }
            get => versionInitialized;
        }

        public bool DisposeAspect
        {
            set
            {
                lock (categoryID)
                {
                    queryInstance = value;
                    DisposeToolbar(7812, queryInstance);
                }
            }
            get => queryInstance;
        }

        public bool CloneTemplate
        {
            set
            {
                lock (categoryID)
                {
                    outputInitialized = value;
                    DisposeToolbar(7814, outputInitialized);
                }
            }
            get => outputInitialized;
        }

        public bool DisposeFile
        {
            set
            {
                lock (categoryID)
                {
                    // changed is computed before the assignment, so NavigateTextFile (id 7818)
                    // runs only on a false-to-true transition. Setting true while already true
                    // resends only 7816, and setting false never triggers 7818.
                    var changed = managerToken != value;
                    managerToken = value;
                    DisposeToolbar(7816, managerToken);// Turn on the loop generator
                    if (changed && managerToken)
                    {
                        NavigateTextFile();
                    }
                }
            }
            get => managerToken;
        }

        /// <summary>
        /// Reads the first six entries and casts each to its int value. A shorter array throws
        /// partway through, after earlier slots are overwritten and before NavigateProject is
        /// reached.
        /// </summary>
        public void DeployPackage(PluginConverter[] urlList)
        {
            lock (categoryID)
            {
                for (var cancelInitialized = 0; cancelInitialized < lastVariable; ++cancelInitialized)
                {
                    uriID[cancelInitialized] = (int)urlList[cancelInitialized];
                }
                // Sends the whole assignment array in one call under id 7822, not one call per
                // channel.
                NavigateProject(7822, uriID);
            }
        }

        /// <summary>
        /// These three commands carry no value and change no field, so unlike the setters they take
        /// no lock.
        /// </summary>
        public void NavigateTextFile()
        {
            TestDisk(7818);// Oscillator RESYnchronize
        }

        public void PrintTreeNode()
        {
            TestDisk(7819);// Reset the oscillators
        }

        public void ConnectRegistry()
        {
            TestDisk(7820);// Calibrate all channels
        }

        /// <summary>
        /// Checks use the setter id plus one (7805 for 7804, 7807 for 7806, and so on). All checks
        /// run, and the result is true only if every one succeeds.
        /// </summary>
        public override bool AddView(EditorConverter urlList)
        {
            var pass = DisableAddin(urlList, 7803, "BLITS Gen used", userDataID);
            if (!DisableAddin(urlList, 7805, "BLITS Gen inState", containerCollection)) pass = false;
            for (var cancelInitialized = 0; cancelInitialized < lastVariable; ++cancelInitialized)
            {
                // Every channel uses id 7807, and the label carries the channel index, for example
                // "BLITS Gen inputRoute 2".
                if (!CopyConnection(urlList, 7807, $"BLITS Gen inputRoute {cancelInitialized}", cancelInitialized, cancelInitialized, queryCache[cancelInitialized])) pass = false;
            }
            if (!QuoteStub(urlList, 7809, "BLITS Gen gain", timerCache)) pass = false;
            if (!DisableAddin(urlList, 7811, "BLITS Gen generate51", versionInitialized)) pass = false;
            if (!DisableAddin(urlList, 7813, "BLITS Gen generateStereo", queryInstance)) pass = false;
            if (!DisableAddin(urlList, 7815, "BLITS Gen generatePhaseCheck", outputInitialized)) pass = false;
            if (!DisableAddin(urlList, 7817, "BLITS Gen loop", managerToken)) pass = false;
            return pass;
        }
        public enum PluginConverter
        {
            urlList = -1,
            cancelInitialized = 0,
            parentVersion = 1,
            childUrl = 2,
            userDataID = 3,
            categoryID = 4,
            keywordsCount = 5,
        }
    }
    /// <summary>
    /// Oscillator state: function type, gain, requested and derived tone frequency, and a bandpass
    /// filter with centre, width and on switch. The base receives 7706 and
    /// MemoryCollection.childUrl. Checks in AddView use the setter id plus one.
    /// </summary>
    public class AssemblyQueue : NodeService, DirectoryHelper, MenuItemAttribute
    {

        /// <summary>
        /// The three codes that BuildCondition produces for serialization, forwarding and checking.
        /// </summary>
        private enum DirectoryTable
        {
            urlList,
            cancelInitialized,
            parentVersion
        }
        /// <summary>
        /// Derived tone frequency, written only by GenerateOptions. It stays 0 after construction
        /// until RegisterStub or DeleteContext is set.
        /// </summary>
        private uint categoryLength;
        private bool containerCollection;
        private PRIRORA.NetworkTypes.GeneratorFunction syncObjectSet;
        private float timerCache;
        /// <summary>
        /// Requested frequency. It reaches the engine only through GenerateOptions, when the
        /// function type is tableSymbol.
        /// </summary>
        private uint idMap;
        private float activeFilter;
        private float logEnabled;
        private bool managerHandle;            // bandpass filter

        public AssemblyQueue(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, 7706, MemoryCollection.childUrl)
        {
            // Call DisposeSymbol to set non zero / non false default values
            DisposeSymbol();
        }
        /// <summary>
        /// Collapses the function type into three codes: gainId and tableSymbol give parentVersion
        /// (2), squareProject gives urlList (0), and every other type gives cancelInitialized (1).
        /// </summary>
        private DirectoryTable BuildCondition(PRIRORA.NetworkTypes.GeneratorFunction urlList)
        {
            switch (urlList) {
                case PRIRORA.NetworkTypes.GeneratorFunction.gainId:
                case PRIRORA.NetworkTypes.GeneratorFunction.tableSymbol:
                    return DirectoryTable.parentVersion;
                case PRIRORA.NetworkTypes.GeneratorFunction.squareProject:
                    return DirectoryTable.urlList;
                default:
                    return DirectoryTable.cancelInitialized;
            }
        }
        public sealed override void DisposeSymbol() {
            containerCollection = false;
            // Resets the inherited route value, which HideNetwork and AddView send as a uint.
            userDataInitialized = MemoryCollection.cancelInitialized;
            timerCache = 0;
            syncObjectSet = PRIRORA.NetworkTypes.GeneratorFunction.gainId;
            idMap = 1;
            // Match the DefaultValue attributes on DisableTemplate (1000) and InsertAssembly (2).
            activeFilter = 1000;
            logEnabled = 2;
            managerHandle = false;
        }

        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                // Buffer layout: SaveDialog, userDataID, on switch, route, function code, gain,
                // requested frequency, centre, width, then the filter switch. The function type
                // goes out as its BuildCondition code, not its raw value.
                var stateRef = ConfigQueue.UnregisterEditor(7700, 128);

                stateRef.RebuildImage((uint) SaveDialog);
                stateRef.QuoteOptions(userDataID);
                stateRef.QuoteOptions(containerCollection);
                stateRef.RebuildImage((uint) userDataInitialized);
                stateRef.RebuildImage((uint) BuildCondition(syncObjectSet));
                stateRef.CheckMenuItem(timerCache);
                stateRef.RebuildImage(idMap);
                stateRef.CheckMenuItem(activeFilter);
                stateRef.CheckMenuItem(logEnabled);
                stateRef.QuoteOptions(managerHandle);
                urlList.DeleteToolbox(stateRef, false); // Not nested in a block
            }
        }

        /// <summary>
        /// Only gainId and tableSymbol derive a frequency: gainId forces 1000, and tableSymbol
        /// copies idMap. For example, tableSymbol with idMap 440 stores 440 and sends it under
        /// 7712, while any other type leaves categoryLength unchanged and sends nothing.
        /// </summary>
        private void GenerateOptions()
        {
            switch (syncObjectSet) {
                case PRIRORA.NetworkTypes.GeneratorFunction.gainId:
                case PRIRORA.NetworkTypes.GeneratorFunction.tableSymbol:
                    categoryLength = syncObjectSet == PRIRORA.NetworkTypes.GeneratorFunction.gainId ? 1000 : idMap;
                    DisableCommand(7712, categoryLength);
                    break;
            }
        }
        [Category("Oscillator")]
        [DisplayName("On")]
        [Description("Turn oscillator on")]
        [DefaultValue(false)]
        public bool FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    containerCollection = value;
                    DisposeToolbar(7704, containerCollection);

                }
            }
            get => containerCollection;
        }

        [Category("Oscillator")]
        [DisplayName("Function Type")]
        [Description("The type waveform to generate")]
        [DefaultValue(PRIRORA.NetworkTypes.GeneratorFunction.gainId)]
        public PRIRORA.NetworkTypes.GeneratorFunction RegisterStub
        {
            set
            {
                lock (categoryID)
                {
                    // The field must be stored before GenerateOptions, which reads it. Calling
                    // GenerateOptions first would derive the frequency from the previous function
                    // type.
                    syncObjectSet = value;
                    GenerateOptions();
                    DisableCommand(7710, (uint)BuildCondition(syncObjectSet));
                }
            }
            get => syncObjectSet;
        }

        [Category("Oscillator")]
        [DisplayName("Gain")]
        [Description("Oscillator level")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(0f)]
        public float UpdateNode
        {
            set
            {
                lock (categoryID)
                {
                    timerCache = value;
                    ReplaceRegistry(7708, timerCache);

                }

            }
            get => timerCache;
        }
        [Category("Oscillator")]
        [DisplayName("Actual Tone Frequency")]
        [Description("Actual Pilot tone frequency in Hz")]
        [TypeConverter(typeof(DiskRegistry))]
        [DefaultValue(1000)]
        public uint DeleteContext
        {
            set
            {
                lock (categoryID)
                {
                    idMap = value;
                    // idMap itself is never forwarded. Under gainId this call still sends 1000,
                    // and under other types it sends nothing.
                    GenerateOptions();

                }
            }
            get => idMap;
        }

        [Category("Bandpass Filter")]
        [DisplayName("Centre Freq")]
        [Description("The center frequency of the band pass flter")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(1000f)]
        public float DisableTemplate
        {
            set
            {
                lock (categoryID)
                {
                    activeFilter = value;
                    ReplaceRegistry(7714, activeFilter);

                }
            }
            get => activeFilter;
        }

        [Category("Bandpass Filter")]
        [DisplayName("Width")]
        [Description("The width of the band pass filter")]
        [TypeConverter(typeof(SourceConverter))]
        [DefaultValue(2)]
        public float InsertAssembly
        {
            set
            {
                lock (categoryID)
                {
                    logEnabled = value;
                    ReplaceRegistry(7716, logEnabled);

                }
            }
            get => logEnabled;
        }

        [Category("Bandpass Filter")]
        [DisplayName("On")]
        [Description("Turn the band pass filter on")]
        [DefaultValue(false)]
        public bool ChangeSymbol
        {
            set
            {
                lock (categoryID)
                {
                    managerHandle = value;
                    DisposeToolbar(7718, managerHandle);

                }
            }
            get => managerHandle;
        }

        public override bool AddView(EditorConverter urlList)
        {
            // RegisterIcon is inherited. The frequency check reports the derived categoryLength,
            // not the requested idMap.
            var pass = DisableAddin(urlList, 7703, "Generator+ used", RegisterIcon);
            if (!DisableAddin(urlList, 7705, "Generator+ inState", containerCollection)) pass = false;
            if (!QuoteAspect(urlList, 7707, "Generator+ input route", (uint)userDataInitialized)) pass = false;
            if (!QuoteAspect(urlList, 7711, "Generator+ function type", (uint)BuildCondition(syncObjectSet))) pass = false;
            if (!QuoteStub(urlList, 7709, "Generator+ gain", timerCache)) pass = false;
            if (!QuoteAspect(urlList, 7713, "Generator+ actual tone frequency", categoryLength)) pass = false;
            if (!QuoteStub(urlList, 7715, "Generator+ band pass centre freq", activeFilter)) pass = false;
            if (!QuoteStub(urlList, 7717, "Generator+ band pass width", logEnabled)) pass = false;
            if (!DisableAddin(urlList, 7719, "Generator+ band pass inState", managerHandle)) pass = false;
            return pass;
        }
    }
}
