/*
 * Holds the process-wide meter ballistics settings: peak hold and overload hold in seconds, plus
 * attack and release rates and the coefficients derived from them. Each setting is published as a
 * ViewType function and watched through a FunctionViewerControl. Property setters push new values
 * out to the function, while viewer ValueChanged events write incoming values straight into the
 * fields. SelectOutline creates the functions and then calls ListDatabase to create and subscribe
 * the viewers. DriveManager and MenuConverter read these settings through the singleton instance.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.MeterSlotsLib
{
    public class RegistryConverter : Singleton<RegistryConverter>
    {
        public static double versionCount = 40d;
        /// <summary>
        /// Fixed coefficients that MenuConverter uses for SignalOverview: 20000/10 = 2000 for
        /// attack and -20000/500 = -40 for release.
        /// </summary>
        public static double childNames = ReduceTeltanex(10d, true);
        public static double syncObjectLength = ReduceTeltanex(500d, false);

        public const bool lineMap = true;
        /// <summary>
        /// These sit one above the published maxima of 10 and 60 seconds, and DriveManager treats
        /// them as an Int32.MaxValue-second hold.
        /// </summary>
        public const int optionsInitialized = 11;
        public const int messagePosition = 61;
        public const double handlerAvailable = 40d;
        public const double managerCollection = 10d;
        public const double firstLog = 40d;
        public const double lastUrl = 40d;
        public const double activeKeywords = 10d;
        public const double categoryCollection = 40d;
        public const double keywordsPosition = 40d;
        public const double firstName = 100d;

        private ViewType attackRateFunction;
        private ViewType releaseRateFunction;
        private ViewType peakHoldFunction;
        private ViewType overloadHoldFunction;

        private FunctionViewerControl attackRateViewer;
        private FunctionViewerControl releaseRateViewer;
        private FunctionViewerControl peakHoldViewer;
        private FunctionViewerControl overloadHoldViewer;

        /// <summary>
        /// Match the defaults given to the functions in SelectOutline.
        /// </summary>
        private double peakHoldDuration = 1d;
        private double overloadHoldDuration = 5d;

        private int attackRate = 10;
        private int releaseRate = 500;

        /// <summary>
        /// These start in step with the default rates, 2000 and -40, and every rate change
        /// recomputes them.
        /// </summary>
        private double attackCoefficient = ReduceTeltanex(managerCollection, true);
        private double releaseCoefficient = ReduceTeltanex(500d, false);

        public double ShowRegistry
        {
            get { return peakHoldDuration; }
            set
            {
                // For example, 10.5 becomes 11 while 10 stays 10.
                if (value > optionsInitialized - 1)
                {
                    value = optionsInitialized;
                }
                peakHoldDuration = value;
                // The function stays null until SelectOutline runs, so earlier writes only update
                // the field.
                if (peakHoldFunction != null)
                {
                    peakHoldFunction.SortDatabase(new RealValueEventArgs(peakHoldDuration), false);
                }
            }
        }

        private void OnPeakHoldChanged(object sender, EventArgs e)
        {
            // Incoming values are stored as received, without the clamp the setter applies.
            if (peakHoldViewer.Value is RealValueEventArgs)
            {
                RealValueEventArgs valueEventArgs = peakHoldViewer.Value as RealValueEventArgs;
                peakHoldDuration = valueEventArgs.RealValue;
            }
        }

        public double DetachActivator
        {
            get { return overloadHoldDuration; }
            set
            {
                // Anything above 60 becomes 61.
                if (value > messagePosition - 1)
                {
                    value = messagePosition;
                }
                overloadHoldDuration = value;
                if (overloadHoldFunction != null)
                {
                    overloadHoldFunction.SortDatabase(new RealValueEventArgs(overloadHoldDuration), false);
                }
            }
        }

        private void OnOverloadHoldChanged(object sender, EventArgs e)
        {
            if (overloadHoldViewer.Value is RealValueEventArgs)
            {
                RealValueEventArgs valueEventArgs = overloadHoldViewer.Value as RealValueEventArgs;
                overloadHoldDuration = valueEventArgs.RealValue;
            }
        }

        public int UnregisterAssistant
        {
            get { return attackRate; }
            set
            {
                attackRate = value;
                if (attackRateFunction != null)
                {
                    attackRateFunction.SortDatabase(new RealValueEventArgs(attackRate), false);
                }
                // lineMap is always true, so the attack coefficient is positive: a rate of 20
                // gives 1000.
                attackCoefficient = ReduceTeltanex(attackRate, lineMap);
            }
        }

        private void OnAttackRateChanged(object sender, EventArgs e)
        {
            if (attackRateViewer.Value is RealValueEventArgs)
            {
                RealValueEventArgs valueEventArgs = attackRateViewer.Value as RealValueEventArgs;
                attackRate = valueEventArgs.RealValueAsInt;
                // The coefficient is recomputed on this path too, so it stays in step with the
                // rate whichever way the rate changes.
                attackCoefficient = ReduceTeltanex(attackRate, lineMap);
            }
        }

        public double RemoveReference
        {
            get { return attackCoefficient; }
        }

        public int ReduceAction
        {
            get { return releaseRate; }
            set
            {
                releaseRate = value;
                if (releaseRateFunction != null)
                {
                    releaseRateFunction.SortDatabase(new RealValueEventArgs(releaseRate), false);
                }
                // Release coefficients are negative: 500 gives -40 and 1000 gives -20.
                releaseCoefficient = ReduceTeltanex(releaseRate, false);
            }
        }

        private void OnReleaseRateChanged(object sender, EventArgs e)
        {
            if (releaseRateViewer.Value is RealValueEventArgs)
            {
                RealValueEventArgs valueEventArgs = releaseRateViewer.Value as RealValueEventArgs;
                releaseRate = valueEventArgs.RealValueAsInt;
                releaseCoefficient = ReduceTeltanex(releaseRate, false);
            }
        }

        public double NavigateSymbol
        {
            get { return releaseCoefficient; }
        }

        /// <summary>
        /// Creates the four functions with their default, minimum and maximum: attack 10 in 1..100,
        /// release 500 in 100..1000, peak hold 1 in 0..10, and overload hold 5 in 0..60.
        /// </summary>
        public void SelectOutline()
        {
            attackRateFunction = new ViewType("MeterAttackRate", 0, AssignerRegularity.Default, 0, 10d,
                                      1d, firstName, new[] { "Att" });
            releaseRateFunction = new ViewType("MeterReleaseRate", 0, AssignerRegularity.Default, 0,
                                         500d, firstName, 1000d, new[] { "Rel" });
            peakHoldFunction = new ViewType("MeterPeakHoldDuration", 0, AssignerRegularity.Default,
                                       0, 1d, 0d, 10d, new[] { "PkH" });
            overloadHoldFunction = new ViewType("MeterOverloadHoldDuration", 0,
                                        AssignerRegularity.Default, 0, 5d, 0d, 60d,
                                        new[] { "OvH" });

            ListDatabase();
        }

        public void ListDatabase()
        {
            // Each viewer watches the hardware-side function of the same name and feeds its
            // changes to the matching handler.
            attackRateViewer =
                new FunctionViewerControl(new NetworkFunctionId("MeterAttackRate", AssignerRegularity.Default, 0, 0,
                                                                AssignerFunctionLocation.Hardware), null);
            attackRateViewer.ValueChanged += OnAttackRateChanged;

            releaseRateViewer =
                new FunctionViewerControl(new NetworkFunctionId("MeterReleaseRate", AssignerRegularity.Default, 0, 0,
                                                                AssignerFunctionLocation.Hardware), null);
            releaseRateViewer.ValueChanged += OnReleaseRateChanged;

            peakHoldViewer =
                new FunctionViewerControl(
                    new NetworkFunctionId("MeterPeakHoldDuration", AssignerRegularity.Default, 0, 0,
                                          AssignerFunctionLocation.Hardware), null);
            peakHoldViewer.ValueChanged += OnPeakHoldChanged;

            overloadHoldViewer =
                new FunctionViewerControl(new NetworkFunctionId("MeterOverloadHoldDuration",
                                                                AssignerRegularity.Default, 0, 0,
                                                                AssignerFunctionLocation.Hardware), null);
            overloadHoldViewer.ValueChanged += OnOverloadHoldChanged;
        }

        /// <summary>
        /// The coefficient is 20000 divided by the rate, negated for release, e.g. an attack rate
        /// of 10 gives 2000.
        /// </summary>
        public static double ReduceTeltanex(double rate, bool attack)
        {
            // Rates of zero or below are treated as 1, which gives ±20000 instead of a division by
            // zero.
            double divisor = rate > 0 ? rate : 1;
            if (!attack)
            {
                return -20000 / divisor;
            }
            return 20000 / divisor;
        }
    }
}
