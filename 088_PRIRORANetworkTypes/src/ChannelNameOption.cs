/*
 * Five channel name sources, values 0 to 4, with Description as the menu text; the semicolon after
 * the enum body is legal and has no effect.
 */
using ProtoBuf;
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum ChannelNameOption
    {
        [Description("Path Number")]       PathNumber,
        [Description("User Label")]        UserLabel,
        [Description("I/O Physical Device")]    IoPhysicalDevice,
        [Description("I/O Logical Device")]     IoLogicalDevice,
        [Description("Inherited Label")]         InheritedLabel,
    };
}
