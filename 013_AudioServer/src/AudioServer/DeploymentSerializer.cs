/*
 * Mute-master flag for solo in place. It is a bool function that starts false, is exposed as a
 * switch, is never stored, and is grouped as relative master and slave.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DeploymentSerializer : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

        public DeploymentSerializer(string nameToken,
                                AssignerRegularity reasonCount,
                                int syncObjectLength,
                                int activeKeywords)
            : base(windowCount, false)
        {
            this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, new[] { "SIPM", "SIP Mute Master" }, this),
                new NoGenericStorage(this),
                new BoolRelativeMasterSlaveGenericGrouping(this));
        }
        /// <summary>
        /// Left empty, so value changes drive no hardware here. ComponentSet sets the value
        /// directly when its soloed state changes.
        /// </summary>
        protected override void UpdateHardware()
        { }
    }
}
