/*
 * Trace source for GUI code that starts at the Error level unless another level is given, and adds
 * itself to the shared SeveritySetter instance when not running in design mode.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.GUIUtils
{
    public class GuiSeverityTraceSource : SeverityTraceSource
    {
        public GuiSeverityTraceSource(string name) : base(name, SourceLevels.Error, false)
        {
            // Registration is skipped in design mode, so a designer-hosted instance is never added
            // to the SeveritySetter.
            if (ProcessUtil.IsInDesignMode == false)
                Singleton<SeveritySetter>.Instance.Add(this);

        }

        public GuiSeverityTraceSource(string name, SourceLevels defaultLevel) : base(name, defaultLevel, false)
        {
            if (ProcessUtil.IsInDesignMode == false)
                Singleton<SeveritySetter>.Instance.Add(this);

        }
    }
}
