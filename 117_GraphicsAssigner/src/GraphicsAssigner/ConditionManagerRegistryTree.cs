/*
 * Exposes the keyboard input language as a configurable text function named
 * "KeyboardInputLanguage" with code "KIL", defaulting to "en-GB". When UpdateHardware runs, the
 * current value is turned into a CultureInfo and applied through the WPF input language manager
 * taken at construction. The applied language is then traced.
 */
using System.Globalization;
using System.Windows.Input;

using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// 构造配置视图实例
    /// </summary>
    public class ConditionManagerRegistryTree : DatabaseSiteRegistryTree
    {
        private readonly InputLanguageManager languageManager;

        #region 构造函数

        public ConditionManagerRegistryTree(AssignerRegularity regularity, int index, int regular)
            : base(new TextValueEventArgs("en-GB"))
        {
            PrintFunction(new LineOptionsRegistryTree
                            (
                            "KeyboardInputLanguage",
                            regularity,
                            index,
                            regular,
                            "KIL",
                            this
                            ),
                          new TextFileStackRegistryTree(this),
                          new ToolboxOptionsRegistryTree(this));

            // Taken once here, so UpdateHardware uses the manager obtained on the constructing
            // thread.
            languageManager = InputLanguageManager.Current;
        }
        #endregion

        #region GenericFunctionInstance父类成员重写

        private static readonly SeverityTraceSource
    traceSource = new SeverityTraceSource("GraphicsAssigner.ConditionManagerRegistryTree", true);

        protected override void UpdateHardware()
        {
            // A value that is not a valid culture name makes the CultureInfo constructor throw
            // CultureNotFoundException before the language is changed.
            languageManager.CurrentInputLanguage = new CultureInfo(DeployPane.ToDisplayString());

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                              0, "Current Input Language is {0}",
                                          languageManager.CurrentInputLanguage.ToString());
        }
        #endregion

    }
}
