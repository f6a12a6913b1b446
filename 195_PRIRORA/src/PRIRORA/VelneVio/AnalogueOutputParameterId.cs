/*
 * Lists the parameters of an analogue output channel; only Label is read-only.
 */
using System.ComponentModel;

namespace PRIRORA.VelneVio
{
    public enum AnalogueOutputParameterId
    {
        Name,
        [ReadOnly(true)]
        Label,
    }
}
