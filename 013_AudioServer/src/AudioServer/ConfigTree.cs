/*
 * One selectable meter source option: a per-console switch whose true state pushes its site into
 * the owning CommandLoader. Every option built on the same loader is given that loader's
 * IntercancelSet, and is stored in showfiles as a meter item without grouping.
 */
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ConfigTree : IntercancellingBoolGenericFunction
    {
        #region Construction

        public ConfigTree(string nameToken, string[] reasonCount, CommandLoader syncObjectLength, TreeNodeSite activeKeywords, bool activeNames = false)
            : base(syncObjectLength.QuoteActivity, GetInitialValue(activeNames))
        {
            meterSource = activeKeywords;
            selector = syncObjectLength;

            SetFunctions(new SwitchGenericAssignerFunction(nameToken, AssignerRegularity.PerConsole, 0, 0, reasonCount, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Meter),
                         new NoGenericGrouping(this));

            // A default option sets the loader's source at once; selector and meterSource are
            // assigned above first because ListView reads both.
            if (activeNames)
            {
                ListView();
            }
        }

        #endregion

        #region Static member variables

        private static readonly BoolValueEventArgs falseValue = BoolValueEventArgs.False;
        private static readonly BoolValueEventArgs trueValue = BoolValueEventArgs.True;

        #endregion

        #region Private member variables

        private TreeNodeSite meterSource;
        private CommandLoader selector;

        #endregion

        /// <summary>
        /// Implements StateUpdating for the IntercancellingFunction.
        /// </summary>
        protected override void UpdateHardware()
        {
            // A false state does nothing here; only an option turning true changes the loader's
            // source.
            if (base.CurrentBoolValue.BoolValue)
            {
                ListView();
            }
        }

        protected void ListView()
        {
            selector.DeployCommand(meterSource);
        }

        /// <summary>
        /// Maps the default flag to the shared static true or false value.
        /// </summary>
        private static BoolValueEventArgs GetInitialValue(bool isDefault)
        {
            if (!isDefault)
            {
                return falseValue;
            }

            return trueValue;
        }
    }
}
