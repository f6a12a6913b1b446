using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Helper class used to estimate optimal column widths data cells 
    /// in a CSV spreadsheet view.
    /// </summary>
    public class CsvColumnWidths
    {
        #region class members
        /// <summary>
        /// Every column width is kept between 50 and 150 device independent units before the spread
        /// step below.
        /// </summary>
        private const double c_maxWidth=150.0;
        private const double c_minWidth=50.0;
        private const double c_widthFactor=1.2;
        double[] m_widths;
        private readonly Typeface m_fontface = new Typeface(new FontFamily("Arial"), FontStyles.Normal,
             FontWeights.Normal, FontStretches.Normal);
        #endregion
        
        #region public CTOR
        public CsvColumnWidths()
        {}
        #endregion

        #region public member
        #region public property WidthsArray
        public double[] WidthsArray 
        {
            get { return this.m_widths; }
            private set
            {
                this.m_widths = value;
            }
        }
        #endregion
        #region public method CalculateOptimalWidths
        /// <summary>
        /// Fills WidthsArray with one width per column. Precondition: data holds at least maxRows
        /// rows of at least maxCols cells.
        /// </summary>
        public void CalculateOptimalWidths(string[][] data, 
            int maxRows, int maxCols, double maxUiWidth)
        {
            this.WidthsArray = new double[maxCols];
            try
            {
                for (int c = 0; c < maxCols; ++c)
                {
                    double colwidth = c_minWidth;
                    for (int r = 0; r < maxRows; ++r)
                    {
                        var celldata = data[r][c];
                        // Measured width is 1.2 times the Arial 12 text width; for example, text
                        // 100 wide becomes 120.
                        var celldatawidth = MeasureDataStringWidth(celldata);
                        if (celldatawidth > colwidth)
                        {
                            colwidth = celldatawidth;
                        }
                    }
                    if (colwidth > c_maxWidth)
                    {
                        colwidth = c_maxWidth;
                    }
                    this.WidthsArray[c] = colwidth;
                }

                // Test to see if we are smaller than or equal to the available
                // width in the UI.  If we are, then just make the columns 
                // universally max width.
                var maxUsedWidth = this.WidthsArray.Max();
                // Example: 4 columns with a widest of 120 need 480; if the UI is wider than that,
                // all columns get 120 for an even look. With maxCols of 0, Max() throws and the
                // catch below runs.
                if (maxUsedWidth * this.WidthsArray.Length < maxUiWidth)
                {
                    for (var i = 0; i < this.WidthsArray.Length; ++i)
                    {
                        this.WidthsArray[i] = maxUsedWidth;
                    }
                }
            }
            catch (Exception)
            {
                //for some reason we weren't able to determine widths, so 
                //make all widths constant
                for (var i = 0; i < this.WidthsArray.Length; ++i)
                {
                    this.WidthsArray[i] = c_maxWidth;
                }
            }
        }
        #endregion

        #region private method MeasureDataStringWidth
        private double MeasureDataStringWidth(string cellString)
        {
            double pixelsPerDip = 1.0;
            var ft = new FormattedText(cellString, 
                    System.Globalization.CultureInfo.CurrentUICulture, 
                    FlowDirection.LeftToRight, 
                    this.m_fontface, 
                    12.0, //font size
                    Brushes.White,  //doesn't matter for calcs
                    pixelsPerDip);
            return ((ft.Width) * c_widthFactor);
        }
        #endregion
        #endregion
    }
}
