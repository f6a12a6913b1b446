/*
 * Computes display widths for the CSV grid's columns from the text they hold. Each cell is
 * measured in 12-point Arial and scaled by 1.2. A column takes the width of its widest cell, kept
 * between 50 and 150. If the widest column repeated across every column fits the given total
 * width, all columns get that width. Callers read the result from WidthsArray after InsertPane.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.ConfigImportExport.ViewModels
{
  public class ImageOptions
  {
    private const double maxWidth = 150.0; // max column width
    private const double minWidth = 50.0; // min column width
    private const double fontScaleFactor = 1.2; // to account for font bitmap rendering

    private double[] m_pWidthsArray;
    public double[] WidthsArray 
    {
      private set
      {
        m_pWidthsArray = value;  
      }
      get
      {
        return m_pWidthsArray;  
      }
    }

    public void InsertPane(string[][] pData, int numRows, int numColumns, double maxTotalWidth)
    {
      WidthsArray = new double[numColumns];
      try
      {
        // Calculate maximum width of each column
        for (int i = 0; i < numColumns; i++)
        {
          double columnWidth = minWidth;
          for (int j = 0; j < numRows; j++)
          {
            double textWidth = MeasureTextWidth(pData[j][i]);
            if (textWidth > columnWidth)
              columnWidth = textWidth;
          }

          if (columnWidth > maxWidth)
              columnWidth = maxWidth;
          WidthsArray[i] = columnWidth;
        }

        // Example: widths 60, 90 and 120 with a total of 400 give 360 < 400, so all become 120.
        // With a total of 300 they keep their own widths. With zero columns, Max throws and the
        // catch below handles it.
        double totalindividualWidth = WidthsArray.Max();

        // if max cellWidth*numColumns < maxTotalWidth then give every column the max cellWidth
        if ((totalindividualWidth * WidthsArray.Length) < maxTotalWidth)
        {
          for (int i = 0; i < WidthsArray.Length; i++)
            WidthsArray[i] = totalindividualWidth;
        }
      }
      catch (Exception)
      {
        // On any failure, such as a null cell text that FormattedText rejects, every column gets
        // the maximum width.
        for (int i = 0; i < WidthsArray.Length; i++)
          WidthsArray[i] = maxWidth;
      }
    }

    private double MeasureTextWidth(string text)
    {
      FormattedText formattedText = new FormattedText(text,
                                               System.Globalization.CultureInfo.CurrentUICulture,
                                               FlowDirection.LeftToRight,
                                               m_typeface,
                                               12.0,
                                               Brushes.White);

          return formattedText.Width * fontScaleFactor;
    }

    private readonly Typeface m_typeface = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
  }
}
