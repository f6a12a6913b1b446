/*
 * Four independent holders of defaults, each with get/set properties over private fields. Each
 * constructor calls its class's reset method, and calling that method again restores the same
 * values. None of the properties checks or converts what it stores.
 */
namespace AudioEngine
{
    class DialogOptions
    {
		private double valueA;
		private double valueB;
		private double valueC;
		private double valueD;
		private double valueE;

        public DialogOptions()
        {
            ExtractComponent();
        }

        public double A
        {
            get { return valueA; }
            set { valueA = value; }
        }

        public double B
        {
            get { return valueB; }
            set { valueB = value; }
        }

        public double C
        {
            get { return valueC; }
            set { valueC = value; }
        }

        public double D
        {
            get { return valueD; }
            set { valueD = value; }
        }

        public double E
        {
            get { return valueE; }
            set { valueE = value; }
        }

        /// <summary>
        /// Sets A through D to 0 and E to 1 through the property setters, which store the values
        /// unchanged.
        /// </summary>
        public void ExtractComponent()
        {
            A = 0;
            B = 0;
            C = 0;
            D = 0;
            E = 1;
        }
    }

    class VectorHelper
    {
        private int route;
        private double level;

        public VectorHelper()
        {
            LoadEditor();
        }

        /// <summary>
        /// Route starts at FixedRoutes.SILENCE and level at 0. CopyResource and CheckPath expose
        /// route and level.
        /// </summary>
        public void LoadEditor()
        {
            route = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
            level = 0;
        }

        public int CopyResource
        {
            get { return route; }
            set { route = value; }
        }

        public double CheckPath
        {
            get { return level; }
            set { level = value; }
        }
    }

    class MemoryDictionary
    {
		private int mode;
		private double value1;
		private double value2;
		private double value3;
		private double value4;
		private double value5;
		private double step;
		private double fineStep;

        public MemoryDictionary()
        {
            ListConnection();
        }

        /// <summary>
        /// mode starts at 0 and value1 through value5 start at 1.
        /// </summary>
        public void ListConnection()
        {
            // Init displayed spreadsheet with some default values
            mode = 0;  // linear only - default
            value1 = 1;  // usual graph
            value2 = 1;
            value3 = 1;
            value4 = 1;
            value5 = 1;
            // The double divisor makes this a floating-point division: 1 / 100.0 = 0.01, whereas 1
            // / 100 would be the integer 0. fineStep becomes 0.0001 the same way.
            step = 0x0001 / 100.0;
            fineStep = 0x0001 / 10000.0;
        }

        /// <summary>
        /// RebuildControl through FindCondition expose mode, value1 to value5, step and fineStep,
        /// in field order.
        /// </summary>
        public int RebuildControl
        {
            get { return mode; }
            set { mode = value; }
        }

        public double DisableRegistry
        {
            get { return value1; }
            set { value1 = value; }
        }

        public double ViewPartition
        {
            get { return value2; }
            set { value2 = value; }
        }

        public double FindCommand
        {
            get { return value3; }
            set { value3 = value; }
        }

        public double CheckAddin
        {
            get { return value4; }
            set { value4 = value; }
        }

        public double JoinMemory
        {
            get { return value5; }
            set { value5 = value; }
        }

        public double SaveView
        {
            get { return step; }
            set { step = value; }
        }

        public double FindCondition
        {
            get { return fineStep; }
            set { fineStep = value; }
        }
    }

    /// <summary>
    /// Eight float settings; ListConnection through SaveView expose value1 through value8, in that
    /// order.
    /// </summary>
    class WindowInfo
    {
		private float value1;
		private float value2;
		private float value3;
		private float value4;
		private float value5;
		private float value6;
		private float value7;
		private float value8;

        public WindowInfo()
        {
            FindCondition();
        }

        public float ListConnection
        {
            get { return value1; }
            set { value1 = value; }
        }

        public float RebuildControl
        {
            get { return value2; }
            set { value2 = value; }
        }

        public float DisableRegistry
        {
            get { return value3; }
            set { value3 = value; }
        }

        public float ViewPartition
        {
            get { return value4; }
            set { value4 = value; }
        }

        public float FindCommand
        {
            get { return value5; }
            set { value5 = value; }
        }

        public float CheckAddin
        {
            get { return value6; }
            set { value6 = value; }
        }

        public float JoinMemory
        {
            get { return value7; }
            set { value7 = value; }
        }

        public float SaveView
        {
            get { return value8; }
            set { value8 = value; }
        }

        /// <summary>
        /// Writes the fields directly: value2 becomes 1.01, value3 and value4 become 0.5, and the
        /// other five become 0.
        /// </summary>
        public void FindCondition()
        {
            value1 = 0;
            value2 = 1.01f;
            value3 = .5f;
            value4 = .5f;
            value5 = 0;
            value6 = 0;
            value7 = 0;
            value8 = 0;
        }
    }
}
