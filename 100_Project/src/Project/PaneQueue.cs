/*
 * A channel that hands outgoing data to an AssignerService, tagged with a fixed request id and
 * data type. The constructor sets CleanTextFile to True, and nothing in this class changes it.
 */
namespace Project
{
    using System;
    using PRIRORA.AssignerService;
    using PRIRORA.NetworkTypes.DirectData;

    public class PaneQueue : MenuLayout
    {
        private readonly AssignerService _assignerService;

        private readonly int _requestId;

        private readonly DirectDataType _ourDirectDataType;

        public PaneQueue(AssignerService assignerService, DirectDataType dataType, int requestId, string clientName)
            : base(clientName, true)
        {
            this._assignerService = assignerService;
            this._ourDirectDataType = dataType;
            this._requestId = requestId;

            this.CleanTextFile = ConditionStream.True;
        }

        public override void FindDockingPane(EventArgs eventsArg)
        {
            // An argument that is not a DirectDataEventArgs becomes null through the as cast and
            // is passed on as null.
            this._assignerService.CheckStore(this._requestId, this._ourDirectDataType, eventsArg as DirectDataEventArgs);
        }

        public override string ToString()
        {
            // The request id is put first so that channels with the same client name can be told
            // apart.
            return string.Format("{0} {1}", this._requestId, base.ToString());
        }
    }
}
