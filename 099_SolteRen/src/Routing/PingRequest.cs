using SolteRen.Routing;

namespace SolteRen.Routing
{
    //-------------------------------------------------------------------------------------------

    public class PingRequest : RequestWithCallback<PingRequest>
    {
    };

    //-------------------------------------------------------------------------------------------
}
