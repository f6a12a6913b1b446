/*
 * Gives a path-format processing block a Format assigner control. Input on
 * PathFormatAssignerFunction is resolved with Format.FindById and handed to the block's SetFormat,
 * which forwards the format ID to the regularity format manager's SetPathFormat. When a format
 * comes back through ApplyFormatToPath, the block runs the base handling, shows the ID on the
 * control's displays and sets the control's input and output validity from the path's role.
 * PathStereoFunction is a stored on/off switch that asks its parent block to apply its latest
 * format when its hardware update runs.
 */
using System.Diagnostics;
using JetBrains.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    internal class PathFormatAssignerFunction : DisableableAssignerFunction
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(nameof(PathFormatAssignerFunction));

        private readonly IControlsPathFormat m_parentBlock;

        public PathFormatAssignerFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            FormatIdValueEventArgs initValue,
            IControlsPathFormat parentBlock)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsFormat, initValue, InputValidity.InputValid,
                OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
        {
            AddLegends(StandardLegends.FormatLegends);

            m_parentBlock = parentBlock;
        }

        /// <summary>
        /// Only FormatIdValueEventArgs are accepted. An ID that FindById cannot resolve, or any
        /// other argument type, is traced as an error and the block is left untouched.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            if (e is FormatIdValueEventArgs formatIdArgs)
            {
                var format = Format.FindById(formatIdArgs.FormatIdValue);
                if (format != null)
                {
                    m_parentBlock.SetFormat(format);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error,
                        $"Failed to find format {formatIdArgs.FormatIdValue} for {this}.");
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    $"{this} received invalid input {e}.");
            }
        }
    }

    internal class PathStereoFunction : BoolGenericFunction
    {
        private readonly IAppliesPathFormat m_parentBlock;

        public PathStereoFunction(
            [NotNull] string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            [NotNull] BoolValueEventArgs initValue,
            [NotNull] IAppliesPathFormat parentBlock)
            : base(initValue, false)
        {
            m_parentBlock = parentBlock;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, StandardLegends.StereoLegends,
                    this),
                GenericFunctionResources.MakeGenericStorage(GenericFunctionStorageClass.ConsoleStorage, this, regularity),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // The origin is Load while generic storage is loading, and SetFormat otherwise.
            m_parentBlock.ApplyLatestFormat(
                GenericStorage.Loading ? FormatChangeType.Load : FormatChangeType.SetFormat);
        }
    }

    public class SwitchedFormatConsecutiveBlockPathFormatProcessingBlock : ConsecutiveBlockPathFormatProcessingBlock,
        IControlsPathFormat
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(nameof(SwitchedFormatConsecutiveBlockPathFormatProcessingBlock));

        private readonly PathFormatAssignerFunction m_formatAssignerFunction;
        private readonly bool m_formatsStartOnOddPath;

        public SwitchedFormatConsecutiveBlockPathFormatProcessingBlock(
            AssignerRegularity regularity,
            int regular,
            bool defaultToStereo,
            bool formatsStartOnOddPath,
            bool restrictToMaxStereo)
            : base(regularity, regular, defaultToStereo, formatsStartOnOddPath, restrictToMaxStereo)
        {
            m_formatsStartOnOddPath = formatsStartOnOddPath;

            // The control starts with a null value; its displayed value and validity are first set
            // when ApplyFormatToPath runs for this path.
            StoreAssignerFunction(
                m_formatAssignerFunction = new PathFormatAssignerFunction("Format", regularity, regular, 0, null,
                    this));
        }

        /// <summary>
        /// A null entry means an earlier multi-component format covers the path, so the control is
        /// both input and output invalid. An even path, when formats start on odd paths, shows its
        /// format but takes no input. Every other case is fully valid.
        /// </summary>
        private void UpdateFunctionValidity([CanBeNull] FormatId formatId)
        {
            InputValidity inputValidity;
            OutputValidity outputValidity;
            if (formatId == null)
            {
                // We should never be notified that the first Path in a regularity is Unallocated (interpreted to be
                // mono by this function) as the corresponding formatting function will be correcting this on every
                // load and block insertion. The very last path of a regularity, though, is allocated only to a
                // multicomponent enabled by the previous path, so this function will be called even for an unallocated path
                if (Regular == AssignerRegularityHelper.Min(Regularity))
                {
                    // The first path can never be covered, so a null there is traced as an error
                    // and the control is left fully valid.
                    inputValidity = InputValidity.InputValid;
                    outputValidity = OutputValidity.OutputValid;
                    s_trace.TraceEvent(TraceEventType.Error,
                        $"UpdateFunctionValidity asked to report null format for first Path in regularity {Regularity}.");
                }
                else
                {
                    inputValidity = InputValidity.InputInvalid;
                    outputValidity = OutputValidity.OutputInvalid;
                }
            }
            else if (m_formatsStartOnOddPath && Regular % 2 == 0)
            {
                inputValidity = InputValidity.InputInvalid;
                outputValidity = OutputValidity.OutputValid;
            }
            else
            {
                inputValidity = InputValidity.InputValid;
                outputValidity = OutputValidity.OutputValid;
            }

            m_formatAssignerFunction.SetInputValidity(inputValidity);
            m_formatAssignerFunction.SetOutputValidity(outputValidity);
        }

        public void SetFormat([NotNull] Format format)
        {
            s_trace.TraceEvent(TraceEventType.Verbose,
                $"SetFormat setting {Regularity}, {Regular} to {format}");

            // Only multi-component formats are refused on even paths here; Mono and other
            // single-component formats are passed on to the manager.
            if (m_formatsStartOnOddPath && Regular % 2 == 0 && format.NumComponents > 1)
            {
                s_trace.TraceEvent(TraceEventType.Warning,
                    $"SetFormat called for {Regularity}, {Regular} with format {format} but block formats must start on odd Paths");
            }
            else
            {
                // A null format is sent as NoFormatId.
                RegularityFormatManager.SetPathFormat(Regular, format?.GetFormatId() ?? FormatId.NoFormatId);
            }
        }

        /// <summary>
        /// The base handling runs first. The displays then get the ID, with null shown as
        /// NoFormatId, and validity is recomputed from the same raw entry.
        /// </summary>
        public override void ApplyFormatToPath([CanBeNull] FormatId formatId, FormatChangeType formatChangeOrigin)
        {
            base.ApplyFormatToPath(formatId, formatChangeOrigin);
            m_formatAssignerFunction.SendToDisplays(new FormatIdValueEventArgs(formatId ?? FormatId.NoFormatId));
            UpdateFunctionValidity(formatId);
        }
    }
}
