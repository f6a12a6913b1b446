/*
 * Contract for early bootstrap components that trace their own construction.
 */
namespace PRIRORA.UtilsLib.Composition
{
	public interface IServerEarlyBootstrapComponent
	{
		void TraceConstruction();
	}
}
