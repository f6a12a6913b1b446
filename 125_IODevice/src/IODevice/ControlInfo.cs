/*
 * Abstract attribute whose concrete subclasses each supply a DecibelRange through DeployCommand.
 */
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    public abstract class ControlInfo : System.Attribute
    {
        public abstract DecibelRange DeployCommand();
    }
}
