/*
 * A request that adds no data, only the inherited response callback.
 */
namespace SolteRen
{
    public class BlankRequest : RequestWithCallback<BlankRequest>
    {
    }
}
