/*
 * Base class that traces each early bootstrap component when its constructor runs.
 */
namespace PRIRORA.UtilsLib.Composition
{
	public abstract class ServerEarlyBootstrapComponent : IServerEarlyBootstrapComponent
	{
		protected ServerEarlyBootstrapComponent()
		{
			TraceConstruction();
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
	}
}
