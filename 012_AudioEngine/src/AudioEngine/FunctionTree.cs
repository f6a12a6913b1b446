/*
 * Holds eight float values behind eight plain read/write properties, one field each, with no
 * checks. The constructor calls ViewPlugin, so a new instance starts with fixed defaults.
 */
namespace AudioEngine
{
    class FunctionTree
    {
        /// <summary>
        /// The fields follow the property order: ShowSymbol uses value0, DeployMenu value1,
        /// PublishPartition value2, RemoveTeltanex value3, UncheckQueue value4, QuoteProject
        /// value5, SearchProject value6 and CleanNetwork value7.
        /// </summary>
        private float value0;
        private float value1;
        private float value2;
        private float value3;
        private float value4;
        private float value5;
        private float value6;
        private float value7;

        public FunctionTree()
        {
            ViewPlugin();
        }
        public float ShowSymbol
        {
            get
            {
                return value0;
            }
            set
            {
                value0 = value;
            }
        }

        public float DeployMenu
        {
            get
            {
                return value1;
            }
            set
            {
                value1 = value;
            }
        }

        public float PublishPartition
        {
            get
            {
                return value2;
            }
            set
            {
                value2 = value;
            }
        }

        public float RemoveTeltanex
        {
            get
            {
                return value3;
            }
            set
            {
                value3 = value;
            }
        }

        public float UncheckQueue
        {
            get
            {
                return value4;
            }
            set
            {
                value4 = value;
            }
        }

        public float QuoteProject
        {
            get
            {
                return value5;
            }
            set
            {
                value5 = value;
            }
        }

        public float SearchProject
        {
            get
            {
                return value6;
            }
            set
            {
                value6 = value;
            }
        }

        public float CleanNetwork
        {
            get
            {
                return value7;
            }
            set
            {
                value7 = value;
            }
        }

        /// <summary>
        /// Writes the fields directly and skips the property setters, so any logic in a setter does
        /// not run on reset. Afterwards DeployMenu reads 1.01, PublishPartition and RemoveTeltanex
        /// read 0.5, and the other five read 0.
        /// </summary>
        public void ViewPlugin()
        {
            value0 = 0.0F;
            value1 = 1.01f;
            value2 = 0.5f;
            value3 = 0.5f;
            value4 = 0.0f;
            value5 = 0.0f;
            value6 = 0.0f;
            value7 = 0.0f;
        }
    }
}
