/*
 * Holds the settings of one bass amp effect on top of NetworkManager's single input route and
 * sends them out in three ways. Each property setter stores a value under nameHandle and passes it
 * to a base-class call with an even id from 5004 to 5022. FormatPartition registers each setting
 * with a readable label and an odd id. CopyLine packs the whole state into one PathDesigner record
 * and hands it to idInstance. ConnectTeltanex defines the reset state and runs from the
 * constructor, so a new instance starts from it.
 */
namespace AudioEngine
{

    using PRIRORA.RalneRen;

    public sealed class IconTable : NetworkManager, MenuStream, PageTree
    {
        /// <summary>
        /// Reset value for the sample rate, which ConnectTeltanex copies into lastCategory.
        /// </summary>
        private const double dataCache = 99999;

        private bool dataMap;

        private float filterInitialized;

        private float addressCollection;

        private float nextPath;

        private float parentData;

        private float nodeLength;

        private float syncObjectDisposed;

        private float handlerSet;

        private double lastCategory;

        /// <summary>
        /// Passes 5006 as the id HideIcon uses to send the input route. It passes 11360 as the base
        /// that InsertDomain adds to SplitTreeNode, so a SplitTreeNode of 2 gives 11362.
        /// </summary>
        public IconTable(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition, 5006, 11360)
        {
            this.ConnectTeltanex();
        }

        /// <summary>
        /// Resets without taking nameHandle and without sending anything. Every setting goes to 0
        /// except post gain (handlerSet), which goes to 1, and sample rate, which goes to
        /// dataCache.
        /// </summary>
        public override void ConnectTeltanex()
        {
            this.previousUserData = 0;
            this.dataMap = false;
            this.filterInitialized = 0;
            this.addressCollection = 0;
            this.nextPath = 0;
            this.parentData = 0;
            this.nodeLength = 0;
            this.syncObjectDisposed = 0;
            this.handlerSet = 1;
            this.lastCategory = dataCache;
        }

        public override void CopyLine()
        {
            PathDesigner serviceRoot;
            // Holding nameHandle for the whole write keeps a setter from changing a field between
            // two writes of the same record.
            lock (this.nameHandle)
            {
                serviceRoot = PathDesigner.ShowDockingPane(
                        5000,
                        8192);
                // Writes follow FormatPartition's order (used, in state, input route, drive
                // through post gain, sample rate) with SplitTreeNode first. Ints go through
                // HideXmlFile, bools through SelectDevice, floats through IncreaseServer and the
                // double through CloseMethod.
                serviceRoot.HideXmlFile(this.SplitTreeNode);
                serviceRoot.SelectDevice(this.containerInstance);
                serviceRoot.SelectDevice(this.dataMap);
                serviceRoot.HideXmlFile(this.previousUserData);
                serviceRoot.IncreaseServer(this.filterInitialized);
                serviceRoot.IncreaseServer(this.addressCollection);
                serviceRoot.IncreaseServer(this.nextPath);
                serviceRoot.IncreaseServer(this.parentData);
                serviceRoot.IncreaseServer(this.nodeLength);
                serviceRoot.IncreaseServer(this.syncObjectDisposed);
                serviceRoot.IncreaseServer(this.handlerSet);
                serviceRoot.CloseMethod(this.lastCategory);
                // SearchPackage is called after the last field and before the record is handed on
                // with false.
                serviceRoot.SearchPackage();
                this.idInstance.DisconnectBookmark(serviceRoot, false);
            }
        }

        public bool QuoteToolbox
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.dataMap = value;
                    this.HideDisk(5004, this.dataMap);
                }
            }
        }

        /// <summary>
        /// This is an explicit PageTree member, so the sample rate can only be set through a
        /// PageTree reference. It goes out through DisconnectDeployment as a double, unlike the
        /// float settings.
        /// </summary>
        double PageTree.FormatCommand
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.lastCategory = value;
                    this.DisconnectDeployment(5022, this.lastCategory);
                }
            }
        }

        /// <summary>
        /// Sets the value FormatPartition labels drive. The float setters below map in order to
        /// presence, blend, bass, mid, treble and post gain, each with its own even id.
        /// </summary>
        public float GenerateDeployment
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.filterInitialized = value;
                    this.LoadPath(5008, (float)this.filterInitialized);
                }
            }
        }

        public float ViewDevice
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.addressCollection = value;
                    this.LoadPath(5010, (float)this.addressCollection);
                }
            }
        }

        public float CloseControl
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.nextPath = value;
                    this.LoadPath(5012, (float)this.nextPath);
                }
            }
        }

        public float SaveNetwork
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.parentData = value;
                    this.LoadPath(5014, (float)this.parentData);
                }
            }
        }

        public float DetachCondition
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.nodeLength = value;
                    this.LoadPath(5016, (float)this.nodeLength);
                }
            }
        }

        public float AttachActivity
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.syncObjectDisposed = value;
                    this.LoadPath(5018, (float)this.syncObjectDisposed);
                }
            }
        }

        public float UpdateNode
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.handlerSet = value;
                    this.LoadPath(5020, (float)this.handlerSet);
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first call that returns false, so no later setting is
        /// registered and the method returns false. Each registration id is one above the id its
        /// setter sends with: drive is set with 5008 and registered with 5009.
        /// </summary>
        public override bool FormatPartition()
        {
            bool result = this.CleanSymbol(5003, "Bass Amp used", this.containerInstance);
            result = result && this.CleanSymbol(5005, "Bass Amp in state", this.dataMap);
            result = result && this.ReplaceDomain(5007, "Bass Amp input route", this.previousUserData);
            result = result && this.OrderMemory(5009, "Bass Amp drive", this.filterInitialized);
            result = result && this.OrderMemory(5011, "Bass Amp presence", this.addressCollection);
            result = result && this.OrderMemory(5013, "Bass Amp blend", this.nextPath);
            result = result && this.OrderMemory(5015, "Bass Amp bass", this.parentData);
            result = result && this.OrderMemory(5017, "Bass Amp mid", this.nodeLength);
            result = result && this.OrderMemory(5019, "Bass Amp treble", this.syncObjectDisposed);
            result = result && this.OrderMemory(5021, "Bass Amp post gain", this.handlerSet);
            return result && this.UncheckDrive(5023, "Bass Amp sample rate", this.lastCategory);
        }
    }
}
