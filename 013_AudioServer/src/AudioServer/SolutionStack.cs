/*
 * Hands out one label provider per audio format. Each provider is created lazily under a lock on
 * the cache and reused after that. An unknown format id gives null.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class SolutionStack
    : IProvidesFormatLabellers
  {
    readonly Dictionary<AudioUtils.Format, FormatLabeller> formatLabellers =
      new Dictionary<AudioUtils.Format, FormatLabeller>();

    ILabelsFormat IProvidesFormatLabellers.GetLabellerForFormat(FormatId formatId)
    {
      AudioUtils.Format format = AudioUtils.Format.FindById(formatId);

      ILabelsFormat labeller;
      if (format == null)
      {
        labeller = null;
      }
      else
      {
        lock (formatLabellers)
        {
          // Lookup and insert share one lock, so callers for the same format always get the same
          // labeller instance.
          if (!formatLabellers.TryGetValue(format, out FormatLabeller formatLabeller))
          {
            formatLabellers[format] = (formatLabeller = new FormatLabeller(format));
          }

          labeller = formatLabeller;
        }
      }
      return labeller;
    }

    /// <summary>
    /// Reads labels from the wrapped format on each access; the component arrays are rebuilt on
    /// every call, in FormatComponents order.
    /// </summary>
    sealed class FormatLabeller
      : ILabelsFormat
    {
      readonly AudioUtils.Format labelledFormat;

      public FormatLabeller(AudioUtils.Format labelledFormat)
      {
        PriroraAssert.Assert(labelledFormat != null, "labelledFormat != null");
        this.labelledFormat = labelledFormat;
      }

      string ILabelsFormat.FormatLabel
      {
        get
        {
          return labelledFormat.DisplayName;
        }
      }

      string[] ILabelsFormat.ComponentLabels
      {
	      get
	      {
		      return  labelledFormat.FormatComponents.Select(component => component.Label).ToArray() ;
	      }
      }

      string[] ILabelsFormat.ComponentFullLabels
      {
	      get
	      {
		      return  labelledFormat.FormatComponents.Select(component => component.FullLabel).ToArray() ;
	      }
      }
    }
  }
}
