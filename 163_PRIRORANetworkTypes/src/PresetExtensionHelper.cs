/*
 * Builds the filename extensions used for preset files. GetFileExtFromPresetData picks one
 * extension from a preset command's data type, combining regularity, path section or effect-type
 * suffixes. PresetSuffixFilterList returns the list of extensions a file filter should accept for
 * one channel-strip section. The fixed entries end in ".pre" through PathElemSuffix. Only the
 * whole-path, input and fader lists pass through the regularity's PresetFileSuffix, so only those
 * can differ between global, per-mix and per-channel assigners.
 */
using System.Collections.Generic;
using System;

namespace PRIRORA.NetworkTypes
{
  /// <summary>
  /// Extension point for preset data
  /// </summary>
  public static class PresetExtensionHelper
  {
    //-------------------------------------------------------------------------
    /// Get File Extension from data in preset structure
    //-------------------------------------------------------------------------
    public static string GetFileExtFromPresetData(PresetCommandArg arg)
    {
      // Only the three data types below are handled; any other value reaches the default branch
      // and throws.
      switch (arg.DataType)
      {
        case PresetDataType.PathElem:
          // A path-element preset's extension is the regularity's own suffix followed by the path
          // section's suffix, concatenated in that order.
          return arg.PresetRegularity.PresetFileSuffix() + arg.PathSectionType.PathElemSuffix();
        case PresetDataType.FXSlot:
          // An effect-slot preset appends ".fxpre" to the rack type's extension, so Reverb gives
          // ".leverb.fxpre"; an unmapped rack type gives only ".fxpre", because GetFileExt then
          // returns an empty string.
          return arg.FxRackEffectType.GetFileExt() + ".fxpre";
        case PresetDataType.FXRack:
          // Whole-rack presets get one fixed extension whatever the other fields of the argument
          // hold.
          return ".fxrackpre";
        default:
          // The console message is written before the throw, so a bad data type appears on the
          // console even when the caller catches the ArgumentException.
          Console.WriteLine("GetFileExtFromPresetData: bad Preset data type!");
          throw new ArgumentException("arg");
      }
    }

    /// <summary>
    /// Returns the file extension filters applicable for a specified section of the channel strip.
    /// </summary>
    /// <param name="presetSection">the type (section) of preset</param>
    /// <param name="presetRegularity">the assigner type (global, per mix, per channel)</param>
    /// <returns>the file extensions for the specified channel strip section.</returns>
    public static List<string> PresetSuffixFilterList(PresetUISection presetSection, AssignerRegularity presetRegularity)
    {
      // Each listed section maps to its own helper; any other section gets a one-element list
      // holding its PathElemSuffix, whatever the regularity.
      switch (presetSection)
      {
        case PresetUISection.WholePath:
          return presetRegularity.WholePathSuffix();
        case PresetUISection.Equaliser:
          return presetRegularity.EqSuffix();
        case PresetUISection.EqualiserFilters:
          return presetRegularity.EqFiltersSuffix();
        case PresetUISection.EqualiserBands:
          return presetRegularity.EqBandsSuffix();
        case PresetUISection.Panner:
          return presetRegularity.PannerSuffix();
        case PresetUISection.Input:
          return presetRegularity.InputSuffix();
        case PresetUISection.Fader:
          return presetRegularity.FaderSuffix();
        case PresetUISection.Compressor:
          return presetRegularity.CompressorSuffix();
        case PresetUISection.Gate:
          return presetRegularity.GateSuffix();
        case PresetUISection.DelayFilter:
          return presetRegularity.DelayFilterSuffix();
        case PresetUISection.DelayTime:
          return presetRegularity.DelayTimeSuffix();
        case PresetUISection.Flow:
          return presetRegularity.FlowSuffix();
        case PresetUISection.Labels:
          return presetRegularity.LabelsSuffix();
        default:
          return new List<string> { presetSection.PathElemSuffix() };
      }
    }

    private static List<string> WholePathSuffix(this AssignerRegularity regularity)
    {
      // Unlike the single-entry helpers, this passes the section suffix to the regularity's
      // PresetFileSuffix overload, which returns the whole list, so the filter depends on the
      // assigner type.
      return regularity.PresetFileSuffix(PresetUISection.WholePath.PathElemSuffix());
    }

    private static List<string> EqSuffix(this AssignerRegularity regularity)
    {
      // The list always holds exactly one suffix and is the same for every regularity; the same
      // holds for each single-entry helper below.
      return new List<string> { PresetUISection.Equaliser.PathElemSuffix() };
    }

    private static List<string> EqFiltersSuffix(this AssignerRegularity regularity)
    {
      return new List<string> { PresetUISection.EqualiserFilters.PathElemSuffix() };
    }

    private static List<string> EqBandsSuffix(this AssignerRegularity regularity)
    {
      return new List<string> { PresetUISection.EqualiserBands.PathElemSuffix() };
    }

    private static List<string> PannerSuffix(this AssignerRegularity regularity)
    {
      return new List<string> { PresetUISection.Panner.PathElemSuffix() };
    }

    private static List<string> InputSuffix(this AssignerRegularity regularity)
    {
      // Like the whole-path filter, the input filter is built by the regularity's
      // PresetFileSuffix, so it can vary with the assigner type.
      return regularity.PresetFileSuffix(PresetUISection.Input.PathElemSuffix());
    }

    private static List<string> FaderSuffix(this AssignerRegularity regularity)
    {
      // The fader filter also goes through PresetFileSuffix and can vary with the assigner type.
      return regularity.PresetFileSuffix(PresetUISection.Fader.PathElemSuffix());
    }

    private static List<string> CompressorSuffix(this AssignerRegularity regularity)
    {
      return new List<string> { PresetUISection.Compressor.PathElemSuffix() };
    }

    private static List<string> GateSuffix(this AssignerRegularity regularity)
    {
      return new List<string> { PresetUISection.Gate.PathElemSuffix() };
    }

    private static List<string> DelayFilterSuffix(this AssignerRegularity regularity)
    {
      return new List<string> { PresetUISection.DelayFilter.PathElemSuffix() };
    }

    private static List<string> DelayTimeSuffix(this AssignerRegularity regularity)
    {
      return new List<string> { PresetUISection.DelayTime.PathElemSuffix() };
    }

    private static List<string> FlowSuffix(this AssignerRegularity regularity)
    {
      return new List<string> { PresetUISection.Flow.PathElemSuffix() };
    }

    private static List<string> LabelsSuffix(this AssignerRegularity regularity)
    {
      return new List<string> { PresetUISection.Labels.PathElemSuffix() };
    }

    private static string PathElemSuffix(this PresetUISection pathElem)
    {
      // GetFileExtension supplies the section's base extension and ".pre" is appended, so every
      // single-entry filter list ends in ".pre".
      return pathElem.GetFileExtension() + ".pre";
    }
  }
}
