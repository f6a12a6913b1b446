/*
 * Assignable function that shows a matrix's current paths on the displays as a path list. It takes
 * no action on input from the surface beyond tracing it as an error. The displays are updated only
 * when DisconnectToolbox is called.
 */
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
    /// <summary>
    /// Assignable function displaying the paths of a matrix.
    /// </summary>
    class ConfigSerializer : AssignerFunction
    {
        private readonly Matrix _queryId;

        public ConfigSerializer(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, Matrix nodeLength)
            : base(queryHeader, currentKeywords, firstUserData, timerMap,
                DisplayAs.DisplayAsPathList,
                new PathListValueEventArgs(),
                InputValidity.InputValid,
                OutputValidity.OutputValid)
        {
            this._queryId = nodeLength;

            this.AddLegends(ChildSession);
        }

        /// <summary>
        /// The static initializer runs before any instance is built, so the constructor's
        /// AddLegends call sees this legend even though the field is declared below it.
        /// </summary>
        private static readonly string[] ChildSession =
        {
            "Chans",
        };



        protected override void Input(ValueEventArgs e)
        {
            Matrices.idInitialized.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                "MatrixCurrentChansFunction received Input {0}", e);
        }

        /// <summary>
        /// Send the current paths to the displays.
        /// </summary>
        public void DisconnectToolbox()
        {
            // Each FreeTextFile entry's UpdateWindow supplies a regularity and regular pair that
            // becomes a PathId; ToList fixes the sequence before it is sent.
            var paths = this._queryId.FreeTextFile.Select(queryHeader => queryHeader.UpdateWindow)
                    .Select(queryHeader => new PathListValueEventArgs.PathId(queryHeader.Regularity, queryHeader.Regular));
            this.SendToDisplays(new PathListValueEventArgs(paths.ToList()));
        }
    }
}
