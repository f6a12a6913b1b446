/*
 * Request with no parameters; completion only invokes the inherited callback.
 */
namespace SolteRen
{
    public class BlankRequest : RequestWithCallback<BlankRequest>
    {
        public BlankRequest()
        {
        }
    }
}
