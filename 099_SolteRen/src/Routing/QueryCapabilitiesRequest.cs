/*
 * Request with no data of its own; all of its behaviour comes from RequestWithCallback.
 */
namespace SolteRen.Routing
{
    public class QueryCapabilitiesRequest : RequestWithCallback<QueryCapabilitiesRequest>
    {
    }
}
