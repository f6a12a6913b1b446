/*
 * Parameterless request; completion only invokes the inherited callback with this instance.
 */
namespace SolteRen.Browsing
{
    public class RestartRequest : RequestWithCallback<RestartRequest>
    {
        public RestartRequest()
        {
        }
    }
}
