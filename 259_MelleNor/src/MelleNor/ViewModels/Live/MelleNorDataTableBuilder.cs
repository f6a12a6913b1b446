/*
 * Builds one page of a routing matrix as an ObservableDataTable, with a "Destinations" text column
 * followed by up to 32 source columns from FirstVisibleColumn and up to 24 destination rows from
 * FirstVisibleRow. Each cell holds the query result indexed [source][destination], stamped with
 * its position on the page. Any exception during either loop is traced and turns the whole result
 * into null.
 */
using System;
using System.Data;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.UtilsLib;
using PRIRORA.MelleNor.ViewModels.Live;

namespace MelleNor.ViewModels.Live
{
    internal class MelleNorDataTableBuilder
    {
        #region Private Fields

        private readonly QueryResultsMelleNorViewModel _queryResults;
        private readonly MelleNorLabelManager _labelManager;

        private readonly MelleNorGridProperties _gridProperties;

        #endregion

        #region MelleNorDataTableConverter Methods

        public MelleNorDataTableBuilder(QueryResultsMelleNorViewModel queryResults, MelleNorLabelManager labelManager
            , MelleNorGridProperties gridProperties)
        {
            PriroraAssert.Assert(queryResults != null);
            PriroraAssert.Assert(labelManager != null);
            PriroraAssert.Assert(gridProperties != null);

            _queryResults = queryResults;
            _labelManager = labelManager;
            _gridProperties = gridProperties;
        }

        #endregion

        #region Build

        #region Private Fields

        private static readonly SeverityTraceSource _traceSource
        = new SeverityTraceSource("MelleNorDataTableBuilder");

        #endregion

        #region Methods

        public ObservableDataTable Build()
        {
            _traceSource.TraceEvent(TraceEventType.Information, 0, "Building DataTable.");

            var viewTable = new ObservableDataTable();
            var visibleColumns = 0;
            viewTable.Columns.Add("Destinations", typeof(string));

            //Set column names
            for (var i = _gridProperties.FirstVisibleColumn; i < _gridProperties.FirstVisibleColumn + 32; ++i)
            {
                // Stops early on the last page, e.g. SourceCount 40 and FirstVisibleColumn 32 give
                // 8 source columns.
                if (_gridProperties.SourceCount <= i)
                {
                    break;
                }

                // The row loop below reuses this count, so it reads exactly the sources that got a
                // column.
                visibleColumns++;
                try
                {
                    // A missing label index or a name already in the table, including
                    // "Destinations", makes Add throw.
                    viewTable.Columns.Add(_labelManager.SourceLabels[i], typeof(MelleNorDestination));
                }
                catch (Exception)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "Query results do not match the source labels.");
                    // The partly built table is dropped, so the caller receives null rather than a
                    // table with columns missing.
                    return null;
                }
            }

            for (var i = _gridProperties.FirstVisibleRow; i < 24 + _gridProperties.FirstVisibleRow; ++i)
            {
                if (_gridProperties.DestinationCount <= i)
                {
                    break;
                }
                var newRow = viewTable.NewRow();
                try
                {
                    // The destination label is cut to at most 30 characters for display.
                    newRow["Destinations"] =
                        RoutingHelpers.ShortenDisplayString(_labelManager.DestinationLabels[i].Label, 30);

                    for (var j = _gridProperties.FirstVisibleColumn; j < _gridProperties.FirstVisibleColumn + visibleColumns;
                        ++j)
                    {
#warning The following two lines are *very* gross. MelleNor design doesn't really allow for infinitely wide matrices, and it isn't really designed to handle transitions between pages very. Very gross hack.
                        // The column position is 1-based because column 0 holds the destination
                        // label: FirstVisibleColumn 64 and j 65 give 2.
                        _queryResults.QueryResults[j][i].MostRecentColumn = j - _gridProperties.FirstVisibleColumn + 1;
                        // The row position is 0-based on the page: FirstVisibleRow 24 and i 30
                        // give 6.
                        _queryResults.QueryResults[j][i].MostRecentRow = i - _gridProperties.FirstVisibleRow;
                        // The cell is found by the source label, which must match a column name
                        // added above.
                        newRow[_labelManager.SourceLabels[j]] = _queryResults.QueryResults[j][i];
                    }
                    // The row is added only after every cell in it is filled, so a failure midway
                    // never leaves a partial row.
                    viewTable.Rows.Add(newRow);
                }
                catch (Exception)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "Query results do not match the source labels.");
                    return null;
                }
            }

            return viewTable;
        }
        #endregion

        #endregion
    }
}
