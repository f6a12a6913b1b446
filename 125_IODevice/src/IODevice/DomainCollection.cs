/*
 * Abstract base whose AttachContext always returns an empty FileTable array.
 */
namespace PRIRORA.IODevice
{
	internal abstract class DomainCollection : ContextTable
	{
		public abstract void Dispose();
		public sealed override FileTable[] AttachContext(PRIRORA.SolraLor.IoFamilyProfile profile) { return new FileTable[0]; }
	}
}
