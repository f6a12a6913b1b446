/*
 * Models a three-input adder in which inputs 0, 1 and 2 each have an int route and a double gain.
 * Routes are set through HideIcon by index and read back through OpenWindow, while each gain has
 * its own setter. Setters take nameHandle and forward the new value with its index: routes go to
 * ResolveView with 1002 and gains to FormatFile with 1004. FormatPartition registers the six
 * values under 1003 and 1005, and CopyLine writes them into one record grouped by input.
 */
namespace AudioEngine
{
    using PRIRORA.RalneRen;

    public class MenuItemTree : ActionContext
    {
        /// <summary>
        /// Route of input 0; reasonPosition and idInitialized are the routes of inputs 1 and 2.
        /// </summary>
        private int previousUserData;

        private int reasonPosition;

        private int idInitialized;

        /// <summary>
        /// Gain of input 0, kept as a double; urlList and colorInstance hold the gains of inputs 1
        /// and 2.
        /// </summary>
        private double addressAvailable;

        private double urlList;

        private double colorInstance;

        public MenuItemTree(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition)
        {
            this.ConnectTeltanex();
        }

        /// <summary>
        /// Every route and gain resets to 0, so the adder starts with zero gain on all inputs.
        /// Nothing is locked or sent here.
        /// </summary>
        public override void ConnectTeltanex()
        {
            this.previousUserData = 0;
            this.reasonPosition = 0;
            this.idInitialized = 0;
            this.addressAvailable = 0;
            this.urlList = 0;
            this.colorInstance = 0;
        }

        public override int EnableStream
        {
            get
            {
                return 1;
            }
        }

        public override int OrderRegistry
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// The argument is ignored, so every input yields 6336 plus userDataAvailable.
        /// </summary>
        public override int InsertDomain(int childHandler)
        {
            return 6336 + this.userDataAvailable;
        }

        public override void CopyLine()
        {
            PathDesigner serviceRoot;
            lock (this.nameHandle)
            {
                serviceRoot = PathDesigner.ShowDockingPane(
                        1000,
                        8192);
                // After SplitTreeNode the record holds three groups of index, route and gain. Each
                // double gain is narrowed to float here, so digits beyond float precision are not
                // written.
                serviceRoot.HideXmlFile(this.SplitTreeNode);
                serviceRoot.HideXmlFile(0);
                serviceRoot.HideXmlFile(this.previousUserData);
                serviceRoot.IncreaseServer((float)this.addressAvailable);
                serviceRoot.HideXmlFile(1);
                serviceRoot.HideXmlFile(this.reasonPosition);
                serviceRoot.IncreaseServer((float)this.urlList);
                serviceRoot.HideXmlFile(2);
                serviceRoot.HideXmlFile(this.idInitialized);
                serviceRoot.IncreaseServer((float)this.colorInstance);
                serviceRoot.SearchPackage();
                this.idInstance.DisconnectBookmark(serviceRoot, false);
            }
        }

        /// <summary>
        /// Indices other than 0, 1 and 2 change nothing and send nothing.
        /// </summary>
        public override void HideIcon(int childHandler, int sessionPosition)
        {
            lock (this.nameHandle)
            {
                if (0 == childHandler)
                {
                    this.previousUserData = sessionPosition;
                    this.ResolveView(1002, 0, this.previousUserData);
                }
                else if (1 == childHandler)
                {
                    this.reasonPosition = sessionPosition;
                    this.ResolveView(1002, 1, this.reasonPosition);
                }
                else if (2 == childHandler)
                {
                    this.idInitialized = sessionPosition;
                    this.ResolveView(1002, 2, this.idInitialized);
                }
            }
        }

        /// <summary>
        /// Returns 0 for any index outside 0 to 2, which looks the same as an input whose route is
        /// 0.
        /// </summary>
        public override int OpenWindow(int childHandler)
        {
            int result = 0;
            lock (this.nameHandle)
            {
                if (0 == childHandler)
                {
                    result = this.previousUserData;
                }
                else if (1 == childHandler)
                {
                    result = this.reasonPosition;
                }
                else if (2 == childHandler)
                {
                    result = this.idInitialized;
                }
            }

            return result;
        }

        /// <summary>
        /// Route setter for input 1. This class declares no such property for input 0, which is set
        /// through HideIcon(0, value).
        /// </summary>
        public int PrintAspect
        {
            set
            {
                this.HideIcon(1, value);
            }
        }

        public int QuoteForm
        {
            set
            {
                this.HideIcon(2, value);
            }
        }

        /// <summary>
        /// Sets input 0's gain. The field keeps the double, but FormatFile receives it as a float.
        /// </summary>
        public double ClearQueue
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.addressAvailable = value;
                    this.FormatFile(1004, 0, (float)this.addressAvailable);
                }
            }
        }

        public double FreeAssembly
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.urlList = value;
                    this.FormatFile(1004, 1, (float)this.urlList);
                }
            }
        }

        public double QuoteVector
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.colorInstance = value;
                    this.FormatFile(1004, 2, (float)this.colorInstance);
                }
            }
        }

        /// <summary>
        /// Each input's index is passed twice to both registration calls, and the chain stops at
        /// the first false.
        /// </summary>
        public override bool FormatPartition()
        {
            bool result = true;
            result = result && this.EditQueue(1003, "adder input route", 0, 0, this.previousUserData);
            result = result && this.EditQueue(1003, "adder input route B", 1, 1, this.reasonPosition);
            result = result && this.EditQueue(1003, "adder input route C", 2, 2, this.idInitialized);
            result = result && this.OrderAddin(1005, "adder gain", 0, 0, (float)this.addressAvailable);
            result = result && this.OrderAddin(1005, "adder gain B", 1, 1, (float)this.urlList);
            result = result && this.OrderAddin(1005, "adder gain C", 2, 2, (float)this.colorInstance);
            return result;
        }
    }
}
