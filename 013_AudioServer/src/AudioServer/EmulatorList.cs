/*
 * Generic function holding one regularity and regular value, stored in the showfile as a
 * production automation item without grouping. Whenever the base class asks for a hardware update,
 * the current value is paired with this function's own path and handed to the node dictionary.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class EmulatorList : RegularityRegularGenericFunction
    {
        /// <summary>
        /// Shared starting value passed to the base: the default regularity with regular 0.
        /// </summary>
        public static readonly RegularityRegularValueEventArgs manager =
            new RegularityRegularValueEventArgs(default(AssignerRegularity), 0);

        private static readonly string[] legends = { "Path", "Console Path" };
        private readonly NodeDictionary nodeDictionary;
        private readonly RegularAndRegularity ownPath;


        public EmulatorList(
            string name, AssignerRegularity regularity, int regular, NodeDictionary nodeDictionary,
            IEnumerable<AssignerRegularity> regularities) : base(manager, regularities)
        {
            this.nodeDictionary = nodeDictionary;
            // The function's own regularity and regular, fixed at construction and sent with every
            // update.
            this.ownPath = new RegularAndRegularity(regularity, regular);

            this.SetFunctions(
                new RegularityRegularGenericAssignerFunction(
                    new FunctionId(name, regularity, regular, 0), legends, this, DisplayAs.DisplayAsRegularityAndRegular
                    ),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ProductionAutomation),
                new NoGenericGrouping(this)
                );
        }

        protected override void UpdateHardware()
        {
            var value = this.CurrentRegularityRegularValue;
            this.nodeDictionary.IncreaseProject(
                this.ownPath, new RegularAndRegularity(value.Regularity, value.Regular));
        }
    }
}
