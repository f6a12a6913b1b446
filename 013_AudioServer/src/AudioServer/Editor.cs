/*
 * Integer assignable function labelled "Out". It forwards each value entered on the surface to the
 * matrix's LoadPage and shows the matrix's RemoveDisk value as a regularity and regular.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{
    class Editor : IntAssignerFunction
    {
        private readonly Matrix _queryId;

        public Editor(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, Matrix nodeLength,
            int nextReason, int parentQuery)
            : base(queryHeader, currentKeywords, firstUserData, timerMap,
                DisplayAs.DisplayAsRegularityAndRegular,
                null,
                nextReason,
                parentQuery,
                InputValidity.InputValid,
                OutputValidity.OutputValid)
        {
            this._queryId = nodeLength;
            
            this.AddLegends(ChildSession);
            // Pushes the current value to the displays at construction, so they show it before any
            // input arrives.
            DisconnectToolbox();
        }

        protected override void IntInput(IntValueEventArgs e)
        {
            _queryId.LoadPage(e.IntValue);
        }

        public void DisconnectToolbox()
        {
            this.SendToDisplays(new IntValueEventArgs(_queryId.RemoveDisk));
        }

        private static readonly string[] ChildSession = { "Out" };
    }
}
