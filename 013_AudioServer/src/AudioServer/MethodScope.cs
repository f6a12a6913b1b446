/*
 * A boolean function owned by a ProjectTree. Its state is exposed through a switch assigner
 * labelled by nextUri, saved with the showfile under path processing, and linked across master and
 * slave grouping. Every hardware update hands control back to the owner's FindStream, which reads
 * the new value itself.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class MethodScope : BoolGenericFunction
    {
        private readonly ProjectTree    rootUserData;

        /// <summary>
        /// The initial value is the shared True or False args chosen by colorEnabled.
        /// </summary>
        public MethodScope(string nameToken,
                             AssignerRegularity reasonCount, int syncObjectLength,
                             int activeKeywords,
                             ProjectTree activeNames,  bool colorEnabled) :
            base(colorEnabled? BoolValueEventArgs.True: BoolValueEventArgs.False, false)
        {
            rootUserData = activeNames;

            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, 
                                                           syncObjectLength, activeKeywords,
                                                           nextUri, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PathProcessing),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] nextUri = {"AN-1",  "Auto N-1 Remove", "Auto Mix Minus Channel Remove"};

        /// <summary>
        /// No value is passed because the owner reads CurrentBoolValue directly.
        /// </summary>
        protected override void UpdateHardware()          { rootUserData.FindStream(); }
    }
}
