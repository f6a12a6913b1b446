/*
 * Contract for bootstrap components that can trace their own construction.
 */
namespace PRIRORA.UtilsLib.Composition
{
	public interface IServerBootstrapComponent
	{
		void TraceConstruction();
	}
}
