/*
 * Holds the DialogEditorServerLayout handed to its constructor as a view-model built on
 * StubInfoServerLayout, and offers a static helper that returns a chooser's wrapped query results.
 * When ConnectProject is called with disposing true it drops that editor reference, then always
 * passes the call on to the base implementation.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using RoutingQueryResult = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingQueryResult;

namespace Routing.ViewModels
{
    public class DiskQueueServerLayout
        : StubInfoServerLayout
    {
        DialogEditorServerLayout solution;

        #region Constructor

        public DiskQueueServerLayout(DialogEditorServerLayout editor)
        {
            solution = editor;
        }

        #endregion // Constructor

        #region  IEnumerable<RoutingQueryResult>

        static IEnumerable<RoutingQueryResult> DetachSolution(SymbolTypeServerLayout chooser)
        {
            return chooser.WrappedQueryResults;
        }

        #endregion  // IEnumerable<RoutingQueryResult>

        protected override void ConnectProject(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    solution = null;
                }
            }
            finally
            {
                // Sitting in finally, the base call runs however the try block exits, so the base
                // class's cleanup is never skipped.
                base.ConnectProject(disposing);
            }
        }
    }
}
