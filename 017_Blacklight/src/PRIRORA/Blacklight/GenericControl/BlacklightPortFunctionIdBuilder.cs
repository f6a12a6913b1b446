/*
 * Builds function ids for one Blacklight port from its driver. An id combines a name prefix from
 * the driver, a one-based regular and an index that separates primary from secondary ports. The
 * three parts are fixed at construction, and BuildFunctionId joins them with a function name under
 * per-Blacklight-card regularity.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System;
    using BulkIO.GenericControl.Functions;
    using BulkIO.GenericControl.Reporting;
    using PRIRORA.IODevice;
    using NetworkTypes;
    using UtilsLib;

    public sealed class BlacklightPortFunctionIdBuilder
    {
        private const int primaryPortIndex = 0;
        private const int secondaryPortIndex = 1;
        private readonly string funcNamePrefix;
        private readonly int regular;
        private readonly int index;

        public BlacklightPortFunctionIdBuilder(BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            this.funcNamePrefix = blacklightPortDriver.BuildFunctionNamePrefix();
            // Regular is one-based: a driver with IndexInRange 2 gives 3.
            this.regular = blacklightPortDriver.IndexInRange + 1;
            this.index = BuildIndex(blacklightPortDriver);
        }

        private static int BuildIndex(BlacklightPortDriver blacklightPortDriver)
        {
            if (blacklightPortDriver is PrimaryBlacklightPortDriver)
            {
                return primaryPortIndex;
            }

            if (blacklightPortDriver is SecondaryBlacklightPortDriver)
            {
                return secondaryPortIndex;
            }

            // Only primary (0) and secondary (1) drivers are accepted; any other driver type makes
            // the constructor throw.
            throw new ArgumentException();
        }

        public string NamePrefix
        {
            get { return this.funcNamePrefix; }
        }

        public int Regular
        {
            get { return this.regular; }
        }

        public int Index
        {
            get { return this.index; }
        }

        public FunctionId BuildFunctionId(string functionName)
        {
            PriroraAssert.Assert(functionName != null, "functionName != null");
            // For example, a secondary driver at IndexInRange 0 asked for "PortName" gives the
            // prefixed name, regular 1 and index 1.
            return new FunctionId(this.NamePrefix + functionName, AssignerRegularity.PerBlacklightCard, this.Regular,
                                  this.Index);
        }
    }
}
