using System.Collections.Generic;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.MelleNor.ViewModels.Live;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using MelleNor.ViewModels.Live;

namespace PRIRORA.MelleNor.ViewModels.Live
{
    #region Grid Header Class

    /// <summary>
    /// XYGridHeader stores information about the headers on the specific axis.
    /// </summary>
    public class XYGridHeader : ViewModel
    {
        private string headerText;
        private int positionalIndex;
        private int relativeIndex;

        /// <summary>
        /// Holds one header slot in the visible window; PositionalIndex is its place in the window
        /// and RelativeIndex its index in the full source or destination list.
        /// </summary>
        public XYGridHeader()
        {
        }

        // Source/Destination's Label Display in the Header
        public string HeaderText
        {
            get => headerText;
            set { headerText = value; OnPropertyChanged("HeaderText"); }
        }

        // Source/Destination's Positional Index that it starts at
        #region The Index where we start the pull of sources/destinations varies based on where the view is currently scrolled
        // NOTE For Example: Say we only wanted 3x3, but we had scrolled to (0, 1), then that means the headers would
        // be drawn from (0, 1) - (2, 3). So the top left corner is (0, 0),  no matter what. Then, the header texts
        // would display Columns 0 - 3 and Rows 1 - 4, and when referring to the RoutableDomainsViewModels.Sources and 
        // RoutableDomainsViewModels.Destinations, they would refer to indices that fall within that range.
        #endregion The Index where we start the pull of sources/destinations varies based on where the view is currently scrolled
        // so (0, 1) would be referring the 0 source, and the 2nd destination.
        public int PositionalIndex
        {
            get => positionalIndex;
            // Set without a change notification, unlike HeaderText.
            set { positionalIndex = value; }
        }

        // Source/Destination's Relative Index that it starts at
        #region Relative Index is going to vary based on what our Positional Index is as well
        // NOTE We use this for the increment/decrement horizontal and vertical scroll
        #endregion Relative Index is going to vary based on what our Positional Index is as well
        public int RelativeIndex
        {
            get => relativeIndex;
            set { relativeIndex = value; }
        }
    }

    #endregion Grid Header Class

    #region XY Grid Properties
    /// <summary>
    /// MelleNorGridProperties manages information about the grid specific data, that is a subset of the overall collected data.
    /// </summary>
    public class MelleNorGridProperties
    {
        /// <summary>
        /// Fixed window size; the header and cell lists are built to these dimensions.
        /// </summary>
        public const int MaxVisibleRows = 32;
        public const int MaxVisibleColumns = 32;
        public const string DestinationLabelHeader = "Destinations";

        #region XY10xN data members
        // Information about what data is actually being viewed in the GUI
        private int firstVisibleRow;
        private int firstVisibleColumn;
        private int destinationCount;
        private int sourceCount;
        #endregion XY10xN data members
        public MelleNorGridProperties()
        {
        }

        /// <summary>
        /// Scroll offsets into the full lists; UpdateData adds them to window indices to find the
        /// labels and results to show.
        /// </summary>
        public int FirstVisibleRow
        {
            get => firstVisibleRow;
            set => firstVisibleRow = value;
        }

        public int FirstVisibleColumn
        {
            get => firstVisibleColumn;
            set => firstVisibleColumn = value;
        }

        public int DestinationCount
        {
            get => destinationCount;
            set => destinationCount = value;
        }

        public int SourceCount
        {
            get => sourceCount;
            set => sourceCount = value;
        }
    }

    #endregion
    /// <summary>
    /// Grid data for XY routing
    /// </summary>
    public class MelleNorGridViewModel : ContainerViewModel
    {
        // Reference class objects
        private readonly QueryResultsMelleNorViewModel queryResults; //Knows about all of the results
        private readonly MelleNorLabelManager labelManager; //Gets the actual chain label and label manages
        private readonly MelleNorGridProperties gridProperties;

        // This holds our cell data that we expose and display in the grid, it's simply a list version of query results that can change in size
        private readonly List<List<MelleNorDestination>> cells;

        // These are the positional headers that go in our DataGrid 
        private readonly List<XYGridHeader> columnHeaders;
        private readonly List<XYGridHeader> rowHeaders;

        // Variables to hold how much data we have in our grid, and how much it can hold
        private int visibleColumns;
        private int visibleRows;

        /// <summary>
        /// Constructor for the Grid Model.
        /// </summary>
        /// <param name="queryResults">Query Results</param>
        /// <param name="labelManager">Grid Label Manager</param>
        /// <param name="gridProperties">Grid Properties</param>
        public MelleNorGridViewModel(QueryResultsMelleNorViewModel queryResults, MelleNorLabelManager labelManager, MelleNorGridProperties gridProperties)
        {
            PriroraAssert.Assert(queryResults != null);
            PriroraAssert.Assert(labelManager != null);
            PriroraAssert.Assert(gridProperties != null);

            this.queryResults = queryResults;
            this.labelManager = labelManager;
            this.gridProperties = gridProperties;

            // Setup our heading and cell data
            columnHeaders = new List<XYGridHeader>();
            // Header and cell lists are allocated once at maximum size and never resized;
            // UpdateData and ClearData write into them by index.
            for (int i = 0; i < MelleNorGridProperties.MaxVisibleColumns; ++i)
            {
                ColumnHeaders.Add(new XYGridHeader());
            }

            // Setup our heading and cell data
            rowHeaders = new List<XYGridHeader>();
            for (int i = 0; i < MelleNorGridProperties.MaxVisibleRows; ++i)
            {
                RowHeaders.Add(new XYGridHeader());
            }

            // Setup our cell data, one empty cell for each visible column and row
            cells = new List<List<MelleNorDestination>>();
            // Cells is indexed [column][row], so the outer list has one entry per visible column.
            for (int i = 0; i < MelleNorGridProperties.MaxVisibleColumns; ++i)
            {
                var tempCells = new List<MelleNorDestination>();
                for (int j = 0; j < MelleNorGridProperties.MaxVisibleRows; ++j)
                {
                    tempCells.Add(null);
                }
                Cells.Add(tempCells);
            }
        }


        public List<List<MelleNorDestination>> Cells => cells;

        /// <summary>
        /// Column (Source) headers to be displayed at the top of the DataGrid
        /// </summary>
        public List<XYGridHeader> ColumnHeaders => columnHeaders;

        /// <summary>
        /// Row (Destination) headers to be displayed at the left of the DataGrid
        /// </summary>
        public List<XYGridHeader> RowHeaders => rowHeaders;

        /// <summary>
        /// Data used for binding to the grid view's horizontal scrollbar. Specifies the physical width of the grid.
        /// </summary>
        public int VisibleColumns
        {
            get => visibleColumns;
            private set => visibleColumns = value;
        }

        /// <summary>
        /// Data used for binding to the grid view's vertical scrollbar. Specifies the physical height of the grid.
        /// </summary>
        public int VisibleRows
        {
            get => visibleRows;
            private set => visibleRows = value;
        }

        /// <summary>
        /// Updates the data in the grid based on what's within the MelleNorGridProperties class.
        /// </summary>
        public void UpdateData()
        {
            // Clearing first removes headers and cells left from a larger or differently scrolled
            // window; notification waits until the end so the view updates once.
            ClearData(raisePropertyChanged: false);
            // Calculate our VisibleColumns and Rows
            VisibleColumns = (labelManager.SourceLabels.Count > MelleNorGridProperties.MaxVisibleColumns) ? MelleNorGridProperties.MaxVisibleColumns : labelManager.SourceLabels.Count;
            // Rows use DestinationCount while the header loop below indexes DestinationLabels, so
            // the two must stay the same length.
            VisibleRows = (labelManager.DestinationCount > MelleNorGridProperties.MaxVisibleRows) ? MelleNorGridProperties.MaxVisibleRows : labelManager.DestinationCount;

            // Set up our column header data. Some text will fall off the edge, or be empty if the grid is greater than or less than the data set.
            for (var i = 0; (i + gridProperties.FirstVisibleColumn < labelManager.SourceLabels.Count) && (i < columnHeaders.Count); ++i)
            {
                columnHeaders[i].HeaderText = labelManager.SourceLabels[i + gridProperties.FirstVisibleColumn];
                columnHeaders[i].PositionalIndex = i;
                columnHeaders[i].RelativeIndex = i + gridProperties.FirstVisibleColumn;
            }

            // Same for Row Headers.
            for (var i = 0; (i + gridProperties.FirstVisibleRow < labelManager.DestinationCount) && (i < rowHeaders.Count); ++i)
            {
                // Destination labels are cut to 30 characters for the row header.
                rowHeaders[i].HeaderText = labelManager.DestinationLabels[i + gridProperties.FirstVisibleRow].Label.ShortenDisplayString(30);
                rowHeaders[i].PositionalIndex = i;
                rowHeaders[i].RelativeIndex = i + gridProperties.FirstVisibleRow;
            }

            // Now set up our cell data, these will always be visible
            for (var i = 0; IsValidCell(i); ++i)
            {
                // The inner bound passes i as y, so the row check indexes the source column i +
                // FirstVisibleColumn that the outer loop already validated.
                for (var j = 0; IsValidCell(j, i); ++j)
                {
                    // The query result records where it was last drawn in the window (column i,
                    // row j), not its position in the full result set.
                    queryResults.QueryResults[i + gridProperties.FirstVisibleColumn][j + gridProperties.FirstVisibleRow].MostRecentColumn = i;
                    queryResults.QueryResults[i + gridProperties.FirstVisibleColumn][j + gridProperties.FirstVisibleRow].MostRecentRow = j;

                    Cells[i][j] = queryResults.QueryResults[i + gridProperties.FirstVisibleColumn][j + gridProperties.FirstVisibleRow];
                }
            }

            // Notify the GUI that our data has changed
            OnPropertyChanged("ColumnHeaders");
            OnPropertyChanged("RowHeaders");
            OnPropertyChanged("Cells");
            OnPropertyChanged("VisibleColumns");
            OnPropertyChanged("VisibleRows");
        }

        public void ClearData(bool raisePropertyChanged = true)
        {
            VisibleColumns = 0;
            VisibleRows = 0;
            // Reset our column header indices and text headers
            for (var i = 0; i < columnHeaders.Count; ++i)
            {
                columnHeaders[i].HeaderText = "";
                columnHeaders[i].PositionalIndex = 0;
                columnHeaders[i].RelativeIndex = 0;
            }

            // Reset our row header indices and text headers
            for (var i = 0; i < rowHeaders.Count; ++i)
            {
                rowHeaders[i].HeaderText = "";
                rowHeaders[i].PositionalIndex = 0;
                rowHeaders[i].RelativeIndex = 0;
            }

            // Reset our cell data to null
            for (var i = 0; i < columnHeaders.Count; ++i)
            {
                for (var j = 0; j < rowHeaders.Count; ++j)
                {
                    Cells[i][j] = null;
                }
            }

            // UpdateData passes false so that it raises the notifications itself once after
            // refilling.
            if (raisePropertyChanged)
            {
                OnPropertyChanged("ColumnHeaders");
                OnPropertyChanged("RowHeaders");
                OnPropertyChanged("Cells");
                OnPropertyChanged("VisibleColumns");
                OnPropertyChanged("VisibleRows");
            }
        }

        /// <summary>
        /// Column bound: the window column must exist in both the query results and the source
        /// labels and fit in the header list, so a short result set stops early and leaves later
        /// cells null.
        /// </summary>
        private bool IsValidCell(int i)
        {
            return i + gridProperties.FirstVisibleColumn < queryResults.QueryResults.Count &&
                   i + gridProperties.FirstVisibleColumn < labelManager.SourceCount &&
                   i < ColumnHeaders.Count;
        }

        /// <summary>
        /// Row bound for the column y: x is the window row, checked against destinations, the row
        /// header count and that column's own result length, which may be shorter than the
        /// destination count.
        /// </summary>
        private bool IsValidCell(int x, int y)
        {
            return x + gridProperties.FirstVisibleRow < labelManager.DestinationCount &&
                   x < RowHeaders.Count &&
                   x + gridProperties.FirstVisibleRow < queryResults.QueryResults[y + gridProperties.FirstVisibleColumn].Count;
        }
    }
}
