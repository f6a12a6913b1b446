/*
 * Combines redundancy participation, naming and redundancy control, and adds a method that applies
 * a role.
 */
namespace PRIRORA.IODevice
{
    public interface IRedundantDevice : IRedundancyParticipant, INamedDevice, IRedundancyControl
	{
		void ApplyRedundancyRole(ActivatorDesignerRegistryTree role);
	}
}
