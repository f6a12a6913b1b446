/*
 * Ownership domains as uint codes; every domain but Device is marked Indexed(true).
 */
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.WelveZo.Ownership
{
    [VersionOneFeature]
    public enum DomainId : uint
    {
        Device = 0,
        [Indexed(true)]
        AnalogueInputChannel = 1,
        [Indexed(true)]
        Gpo = 2,
        [Indexed(true)]
        DigitalInputChannel = 3
    }
}
