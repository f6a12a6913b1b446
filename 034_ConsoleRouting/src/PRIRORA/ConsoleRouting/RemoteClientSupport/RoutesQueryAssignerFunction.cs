/*
 * Runs a routes query for the subjects in each input and shows the results. Input starts a session
 * on the query service, whose output handler, a RoutingQueryDisplayHandler, sends the results to
 * this function's displays. Input with no subjects clears the displays instead.
 */
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices;
using ConsoleRouting;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    /// <summary>
    /// Function to perform routes queries.
    /// </summary>
    public class RoutesQueryAssignerFunction : AssignerFunction
    {
        private readonly StreamFactoryServerLayout routesQueryService;

        public RoutesQueryAssignerFunction(string functionName)
            : base(functionName,
                   AssignerRegularity.Source,
                   0,
                   0,
                   // Numerical display with no auto-ranging.
                   DisplayAs.ReadOnlyNumericText,
                   null,
                   InputValidity.Singular,
                   OutputValidity.Singular,
                   DisplayUnits.Plain,
                   LedColourType.Oval)
        {
            var service = new StreamFactoryServerLayout
                              {
                                  QueryOutputHandler = new RoutingQueryDisplayHandler(this),
                              };
            service.AllocatePage = Layers.Destination;
            routesQueryService = service;
        }

        /// <summary>
        /// Sending event args that carry no subjects or results is how the displays are cleared.
        /// </summary>
        private void ClearDisplays()
        {
            // Clear the displays.
            SendToDisplays(new RoutingValueEventArgs());
        }

        #region AssignerFunction implementation

        /// <summary>
        /// To be called when the input is changed. Performs a routes query.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var value = e as RoutingValueEventArgs;
            // Only RoutingValueEventArgs is accepted. Any other type throws an ArgumentException
            // that names the actual type.
            if (value == null)
                throw new System.ArgumentException(string.Format("Unexpected event args type {0}", e.GetType()), "e");

            // Perform the query.
            var subjects = value.Subjects;
            if (subjects == null)
            {
                ClearDisplays();
                return;
            }

            // The value returned by StartSession is not checked. Results come back through the
            // handler rather than from this call.
            routesQueryService.StartSession(subjects);
        }

        #endregion
    }
}
