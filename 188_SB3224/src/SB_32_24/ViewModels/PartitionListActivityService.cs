/*
 * Restricts AssignableControlAttribute construction to a ChannelSwitchInputParameterId plus a
 * category header; no members are added.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class PartitionListActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The header and id are forwarded as given, with null supplied for the base's third
        /// argument.
        /// </summary>
        public PartitionListActivityService(string categoryHeader, ChannelSwitchInputParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
