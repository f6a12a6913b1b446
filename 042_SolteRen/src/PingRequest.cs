/*
 * Ping request type that carries its callback through the generic base class.
 */
namespace SolteRen
{
    
    public class PingRequest : RequestWithCallback<PingRequest>
    {
        public PingRequest()
            : base()
        {
        }
    }

}
