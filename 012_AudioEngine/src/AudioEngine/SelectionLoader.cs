/*
 * Holds the settings of an amp-and-cabinet effect on NetworkManager's single input route, using
 * ids in the 4900 range. Float setters store a value under nameHandle and send it with an even id
 * from 4908 to 4922, while the bool uses 4904 and the sample rate 4924. FormatPartition registers
 * each setting with the odd id one above its setter's id. CopyLine writes the full state into one
 * PathDesigner record created with 4900, and ConnectTeltanex gives the reset state and runs from
 * the constructor.
 */
namespace AudioEngine
{

    using PRIRORA.RalneRen;

    public sealed class SelectionLoader : NetworkManager, MenuStream, PageTree
    {
        /// <summary>
        /// Reset value for the sample rate (lastCategory), which ConnectTeltanex assigns on every
        /// reset.
        /// </summary>
        private const double dataCache = 99999;

        private bool dataMap;

        private float outputCount;

        private float dataHandle;

        private float generatorDisposed;

        private float colorCount;

        private float filterInitialized;

        private float currentColor;

        private float lockHeader;

        private float handlerSet;

        private double lastCategory;

        /// <summary>
        /// Leading zeros in C# integer literals are still decimal. These values are 4906, the id
        /// for sending the input route, and 11328, the base for InsertDomain.
        /// </summary>
        public SelectionLoader(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition, 00004906, 00011328)
        {
            this.ConnectTeltanex();
        }

        /// <summary>
        /// Pre amp (outputCount) and post gain (handlerSet) reset to 1 and the other floats to 0.
        /// Nothing is locked or sent.
        /// </summary>
        public override void ConnectTeltanex()
        {
            this.previousUserData = 0;
            this.dataMap = false;
            this.outputCount = 1;
            this.dataHandle = 0;
            this.generatorDisposed = 0;
            this.colorCount = 0;
            this.filterInitialized = 0;
            this.currentColor = 0;
            this.lockHeader = 0;
            this.handlerSet = 1;
            this.lastCategory = dataCache;
        }

        public override void CopyLine()
        {
            PathDesigner serviceRoot;
            // The lock keeps setters from changing fields while the record is being written.
            lock (this.nameHandle)
            {
                serviceRoot = PathDesigner.ShowDockingPane(
                        00004900,
                        8192);
                // Fields are written in FormatPartition's order after SplitTreeNode: used, in
                // state, input route, eight floats from pre amp to post gain, then sample rate.
                serviceRoot.HideXmlFile(this.SplitTreeNode);
                serviceRoot.SelectDevice(this.containerInstance);
                serviceRoot.SelectDevice(this.dataMap);
                serviceRoot.HideXmlFile(this.previousUserData);
                serviceRoot.IncreaseServer(this.outputCount);
                serviceRoot.IncreaseServer(this.dataHandle);
                serviceRoot.IncreaseServer(this.generatorDisposed);
                serviceRoot.IncreaseServer(this.colorCount);
                serviceRoot.IncreaseServer(this.filterInitialized);
                serviceRoot.IncreaseServer(this.currentColor);
                serviceRoot.IncreaseServer(this.lockHeader);
                serviceRoot.IncreaseServer(this.handlerSet);
                serviceRoot.CloseMethod(this.lastCategory);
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
                    this.HideDisk(00004904, this.dataMap);
                }
            }
        }

        /// <summary>
        /// Reachable only through a PageTree reference; it sends the sample rate as a double with
        /// 4924.
        /// </summary>
        double PageTree.FormatCommand
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.lastCategory = value;
                    this.DisconnectDeployment(00004924, this.lastCategory);
                }
            }
        }

        /// <summary>
        /// Sets pre amp. The setters below follow FormatPartition's order: buzz, punch, crunch,
        /// drive, low, high and post gain.
        /// </summary>
        public float LoadResource
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.outputCount = value;
                    this.LoadPath(00004908, (float)this.outputCount);
                }
            }
        }

        public float QuoteConnection
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.dataHandle = value;
                    this.LoadPath(00004910, (float)this.dataHandle);
                }
            }
        }

        public float IncreaseAction
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.generatorDisposed = value;
                    this.LoadPath(00004912, (float)this.generatorDisposed);
                }
            }
        }

        public float UnregisterResource
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.colorCount = value;
                    this.LoadPath(00004914, (float)this.colorCount);
                }
            }
        }

        /// <summary>
        /// Drive setter for this effect, sending with 4916.
        /// </summary>
        public float GenerateDeployment
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.filterInitialized = value;
                    this.LoadPath(00004916, (float)this.filterInitialized);
                }
            }
        }

        public float ReplaceWindow
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.currentColor = value;
                    this.LoadPath(00004918, (float)this.currentColor);
                }
            }
        }

        public float ClearCondition
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.lockHeader = value;
                    this.LoadPath(00004920, (float)this.lockHeader);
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
                    this.LoadPath(00004922, (float)this.handlerSet);
                }
            }
        }

        /// <summary>
        /// Short-circuit chain: after the first false, none of the later settings are registered.
        /// For example, pre amp is set with 4908 and registered with 4909.
        /// </summary>
        public override bool FormatPartition()
        {
            bool result = this.CleanSymbol(00004903, "Amp Cab used", this.containerInstance);
            result = result && this.CleanSymbol(00004905, "Amp Cab in state", this.dataMap);
            result = result && this.ReplaceDomain(00004907, "Amp Cab input route", this.previousUserData);
            result = result && this.OrderMemory(00004909, "Amp Cab pre amp", this.outputCount);
            result = result && this.OrderMemory(00004911, "Amp Cab buzz", this.dataHandle);
            result = result && this.OrderMemory(00004913, "Amp Cab punch", this.generatorDisposed);
            result = result && this.OrderMemory(00004915, "Amp Cab crunch", this.colorCount);
            result = result && this.OrderMemory(00004917, "Amp Cab drive", this.filterInitialized);
            result = result && this.OrderMemory(00004919, "Amp Cab low", this.currentColor);
            result = result && this.OrderMemory(00004921, "Amp Cab high", this.lockHeader);
            result = result && this.OrderMemory(00004923, "Amp Cab post gain", this.handlerSet);
            return result && this.UncheckDrive(00004925, "Amp Cab sample rate", this.lastCategory);
        }
    }
}
