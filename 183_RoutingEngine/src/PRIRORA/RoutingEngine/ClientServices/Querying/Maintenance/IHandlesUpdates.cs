/*
 * Base interface for update handlers, exposing only whether their processing data is valid.
 */
namespace PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance
{
	public interface IHandlesUpdates
	{
		bool HasValidProcessingData { get; }
	}
}
