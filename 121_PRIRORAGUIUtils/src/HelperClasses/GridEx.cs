/*
 * Attached string properties that rebuild a Grid's row or column definitions from a
 * comma-separated list whenever the value changes. Each entry is "Auto", a star size such as "2*"
 * or "*", or a plain number of pixels. The new list replaces whatever definitions the grid had,
 * and setting either property on anything other than a Grid does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.HelperClasses
{
    public static class GridEx
    {
        /// <summary>
        /// The empty default means no definitions. The change callback runs only when the value
        /// actually changes, so leaving the default adds nothing.
        /// </summary>
        public static readonly DependencyProperty RowHeightsProperty =
            DependencyProperty.RegisterAttached("RowHeights", typeof(string),
              typeof(GridEx), new PropertyMetadata("", OnRowHeightsChanged));

        public static string GetRowHeights(DependencyObject obj)
        {
            return (string)obj.GetValue(RowHeightsProperty);
        }

        public static void SetRowHeights(DependencyObject obj, string value)
        {
            obj.SetValue(RowHeightsProperty, value);
        }

        public static readonly DependencyProperty ColWidthsProperty =
            DependencyProperty.RegisterAttached("ColWidths", typeof(string),
              typeof(GridEx), new PropertyMetadata("", OnColWidthsChanged));

        public static string GetColWidths(DependencyObject obj)
        {
            return (string)obj.GetValue(ColWidthsProperty);
        }

        public static void SetColWidths(DependencyObject obj, string value)
        {
            obj.SetValue(ColWidthsProperty, value);
        }

        /// <summary>
        /// Clears first so that the new list fully replaces the old rows; an empty or null value
        /// therefore leaves the grid with no row definitions at all. Example: "Auto,2*,*,40" gives
        /// an Auto row, a 2-star row, a 1-star row and a 40-pixel row.
        /// </summary>
        private static void OnRowHeightsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid grid = d as Grid;
            if (grid == null) return;

            grid.RowDefinitions.Clear();

            string heights = e.NewValue as string;
            if (string.IsNullOrEmpty(heights)) return;

            // Entries are not trimmed: "Auto" must match exactly. double.Parse reads numbers with
            // the current culture's format, and any entry that is neither Auto nor a number throws
            // FormatException.
            foreach (string height in heights.Split(','))
            {
                if (height == "Auto")
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                else if (height.EndsWith("*"))
                {
                    string h = height.Replace("*", "");
                    // A bare "*" becomes an empty string once the star is removed, and is read as
                    // 1, the same as "1*".
                    if (string.IsNullOrEmpty(h)) h = "1";
                    double value = double.Parse(h);
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = new GridLength(value, GridUnitType.Star)
                    });
                }
                else
                {
                    double value = double.Parse(height);
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = new GridLength(value, GridUnitType.Pixel)
                    });
                }
            }
        }

        /// <summary>
        /// Parses the same entry syntax as the rows, with the same rules, but fills
        /// ColumnDefinitions from ColWidths.
        /// </summary>
        private static void OnColWidthsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid grid = d as Grid;
            if (grid == null) return;

            grid.ColumnDefinitions.Clear();

            string widths = e.NewValue as string;
            if (string.IsNullOrEmpty(widths)) return;

            foreach (string width in widths.Split(','))
            {
                if (width == "Auto")
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                else if (width.EndsWith("*"))
                {
                    string w = width.Replace("*", "");
                    if (string.IsNullOrEmpty(w)) w = "1";
                    double value = double.Parse(w);
                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(value, GridUnitType.Star)
                    });
                }
                else
                {
                    double value = double.Parse(width);
                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(value, GridUnitType.Pixel)
                    });
                }
            }
        }
    }
}
