/*
 * An abstract DeviceAttribute subtype that requires a readable and writable double property; its
 * constructor passes all four arguments to the base.
 */
namespace AudioEngine
{
	public abstract class OutlineResolver : DeviceAttribute
	{
		public abstract double IncreaseTeltanex { get; set; }

		protected OutlineResolver(ComponentSerializer nextPropStore, int syncObjectCache, int activeManager, int wrapperDisposed) : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed)
		{
		}
	}
}
