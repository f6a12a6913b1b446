/*
 * Holds the settings of a transient shaper and forwards each change to its base class. Every
 * write-only setter stores its value and passes it on with a numeric identifier, all under the
 * shared nameHandle lock. CopyLine sends the whole current state as one PathDesigner message, and
 * FormatPartition runs labelled checks over the same fields. ConnectTeltanex sets the defaults and
 * runs from the constructor, so the fields are set before any setter or CopyLine runs.
 */
namespace AudioEngine
{
    using DspIO;

    public class DomainSerializer : ActionContext, MenuStream, PageTree
    {
        /// <summary>
        /// Same value as the sample rate default that ConnectTeltanex sets.
        /// </summary>
        public const double nameLength = 99999.0;
        /// <summary>
        /// Input route; HideIcon writes it and OpenWindow reads it back.
        /// </summary>
        private int previousUserData;
        private bool dataMap;
        /// <summary>
        /// Sample rate, kept as a double but narrowed to float whenever it is sent.
        /// </summary>
        private double lastCategory;
        private float addressAvailable;
        private float outputHandle;
        private float nodeList;
        /// <summary>
        /// Output gain; its default of 1 differs from the zero defaults of the other float
        /// settings.
        /// </summary>
        private float colorMap;
        private bool nodeSet;

        /// <summary>
        /// Calls ConnectTeltanex so that defaults are in place before the object is used.
        /// </summary>
        public DomainSerializer(ContextDictionary childHandler, int sessionPosition) : base(childHandler, sessionPosition)
        {
            ConnectTeltanex();
        }

        /// <summary>
        /// Resets every setting to its default: zero or false, except a sample rate of 99999.0 and
        /// an output gain of 1. It only assigns fields and forwards nothing to the base class.
        /// </summary>
        public override void ConnectTeltanex()
        {
            this.previousUserData = 0;
            this.dataMap = false;
            this.lastCategory = 99999.0;
            this.addressAvailable = 0f;
            this.outputHandle = 0f;
            this.nodeList = 0f;
            this.nodeSet = false;
            this.colorMap = 1f;
        }

        /// <summary>
        /// Builds one message from ShowDockingPane and writes the fields in a fixed order. Int
        /// values go through HideXmlFile, bools through SelectDevice and floats through
        /// IncreaseServer. Holding the lock throughout means every written value comes from one
        /// consistent state.
        /// </summary>
        public override void CopyLine()
        {
            lock (nameHandle)
            {
                PathDesigner output = PathDesigner.ShowDockingPane(0xd48, 0x2000);
                output.HideXmlFile(SplitTreeNode);
                output.SelectDevice(containerInstance);
                output.SelectDevice(this.dataMap);
                output.HideXmlFile(this.previousUserData);
                // The narrowing is exact for the default, since 99999 is below 2^24.
                output.IncreaseServer((float)this.lastCategory);
                output.IncreaseServer(this.addressAvailable);
                output.IncreaseServer(this.outputHandle);
                output.IncreaseServer(this.nodeList);
                output.SelectDevice(this.nodeSet);
                output.IncreaseServer(this.colorMap);
                // Runs after all fields are written and before the message is handed to
                // idInstance.
                output.SearchPackage();
                this.idInstance.DisconnectBookmark(output, false);
            }
        }

        public override int OrderRegistry
        {
            get
            {
                return 1;
            }
        }

        public override int EnableStream
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// childHandler is ignored; only sessionPosition is stored as the input route and
        /// forwarded.
        /// </summary>
        public override void HideIcon(int childHandler, int sessionPosition)
        {
            lock (nameHandle)
            {
                this.previousUserData = sessionPosition;
                UnregisterForm(0xd4e, this.previousUserData);
            }
        }

        /// <summary>
        /// Ignores its argument and returns the stored input route.
        /// </summary>
        public override int OpenWindow(int childHandler)
        {
            lock (nameHandle)
            {
                return this.previousUserData;
            }
        }

        public override int InsertDomain(int childHandler)
        {
            // Zero selects base 0x2440 and any other value, negatives included, selects 0x24a0.
            // With childHandler 0 and SplitTreeNode 2, the result is 0x2442.
            int num = (childHandler == 0) ? 0x2440 : 0x24a0;
            return (num + SplitTreeNode);
        }

        /// <summary>
        /// Each setter stores its value, then forwards it with its own identifier. Bools go through
        /// HideDisk and floats through LoadPath.
        /// </summary>
        public bool QuoteToolbox
        {
            set
            {
                lock (nameHandle)
                {
                    this.dataMap = value;
                    HideDisk(0xd4c, this.dataMap);
                }
            }
        }

        /// <summary>
        /// Explicit implementation, so the setter can be reached only through a PageTree reference.
        /// The field keeps full double precision.
        /// </summary>
        double PageTree.FormatCommand
        {
            set
            {
                lock (nameHandle)
                {
                    this.lastCategory = value;
                    LoadPath(0xd58, (float)this.lastCategory);
                }
            }
        }

        public float ClearQueue
        {
            set
            {
                lock (nameHandle)
                {
                    this.addressAvailable = value;
                    LoadPath(0xd50, this.addressAvailable);
                }
            }
        }

        public float DeleteDomain
        {
            set
            {
                lock (nameHandle)
                {
                    this.outputHandle = value;
                    LoadPath(0xd52, this.outputHandle);
                }
            }
        }

        public float JoinDirectory
        {
            set
            {
                lock (nameHandle)
                {
                    this.nodeList = value;
                    LoadPath(0xd54, this.nodeList);
                }
            }
        }

        public bool ReduceContext
        {
            set
            {
                lock (nameHandle)
                {
                    this.nodeSet = value;
                    HideDisk(0xd56, this.nodeSet);
                }
            }
        }

        public float EditPane
        {
            set
            {
                lock (nameHandle)
                {
                    this.colorMap = value;
                    LoadPath(0xd5a, this.colorMap);
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first check that returns false. The result is true
        /// only when all nine checks pass, each given an identifier, a label and the current field
        /// value.
        /// </summary>
        public override bool FormatPartition()
        {
            bool flag = true;
            flag = flag && this.CleanSymbol(0xd4b, "Transient Shaper used", this.containerInstance);
            flag = flag && this.ReplaceDomain(0xd4f, "Transient Shaper input route", this.previousUserData);
            flag = flag && this.CleanSymbol(0xd4d, "Transient Shaper inState", this.dataMap);
            flag = flag && this.OrderMemory(0xd59, "Transient Shaper sample rate", (float) this.lastCategory);
            flag = flag && this.OrderMemory(0xd51, "Transient Shaper gain", this.addressAvailable);
            flag = flag && this.OrderMemory(0xd53, "Transient Shaper amount", this.outputHandle);
            flag = flag && this.OrderMemory(0xd55, "Transient Shaper speed", this.nodeList);
            flag = flag && this.CleanSymbol(0xd57, "Transient Shaper invert", this.nodeSet);
            return (flag && this.OrderMemory(0xd5b, "Transient Shaper output gain", this.colorMap));
        }
    }
}
