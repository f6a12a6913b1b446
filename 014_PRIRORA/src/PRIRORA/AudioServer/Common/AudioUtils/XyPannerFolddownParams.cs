/*
 * Holds seven fold-down gains, each starting at the same default, and notifies listeners when one
 * of them really changes. Each setter compares the new value with the stored one. Only when they
 * differ does it store the value and call SaveAspect, which raises the plain change event first
 * and then the applied variant. Setting a value equal to the current one raises nothing.
 */
using System;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    public class XyPannerFolddownParams : IProvidesXyPannerFolddownParams
    {
        /// <summary>
        /// 10^-0.15 is about 0.708, the linear amplitude ratio for -3 dB, because 20·log10(0.708) ≈
        /// -3.
        /// </summary>
        private static readonly double defaultFolddownGain = Math.Pow(10, -0.15);

        private double centreGain = defaultFolddownGain;
        private double surroundGain = defaultFolddownGain;
        private double sideToFrontGain = defaultFolddownGain;
        private double sideToRearGain = defaultFolddownGain;
        private double topGain = defaultFolddownGain;
        
        private double surroundFolddownOverallGain = defaultFolddownGain;
        private double stereoFolddownOverallGain = defaultFolddownGain;

        /// <summary>
        /// Backing delegates for the two events; the explicit add/remove accessors let SaveAspect
        /// invoke them directly.
        /// </summary>
        private EventHandler handlers;
        private EventHandler handlersWithApply;

        public XyPannerFolddownParams()
        {
            
        }

        // folddown
        public double CentreGain
        {
            get => centreGain;
            set
            {
                // Exact double comparison: any difference, however small, counts as a change and
                // fires both events. NaN never equals itself, so assigning NaN fires them on every
                // set.
                if (centreGain != value)
                {
                    centreGain = value;
                    SaveAspect();
                }
            }
        }

        public double SurroundGain
        {
            get => surroundGain;
            set
            {
                if (surroundGain != value)
                {
                    surroundGain = value;
                    SaveAspect();
                }
            }
        }

        public double SideToFrontGain
        {
            get => sideToFrontGain;
            set
            {
                if (sideToFrontGain != value)
                {
                    sideToFrontGain = value;
                    SaveAspect();
                }
            }
        }

        public double SideToRearGain
        {
            get => sideToRearGain;
            set
            {
                if (sideToRearGain != value)
                {
                    sideToRearGain = value;
                    SaveAspect();
                }
            }
        }

        public double TopGain
        {
            get => topGain;
            set
            {
                if (topGain != value)
                {
                    topGain = value;
                    SaveAspect();
                }
            }
        }

        public double SurroundFolddownOverallGain
        {
            get => surroundFolddownOverallGain;
            set
            {
                if (surroundFolddownOverallGain != value)
                {
                    surroundFolddownOverallGain = value;
                    SaveAspect();
                }
            }
        }

        public double StereoFolddownOverallGain
        {
            get => stereoFolddownOverallGain;
            set
            {
                if (stereoFolddownOverallGain != value)
                {
                    stereoFolddownOverallGain = value;
                    SaveAspect();
                }
            }
        }

        public event EventHandler FolddownParamsChanged
        {
            add => handlers += value;
            remove => handlers -= value;
        }

        public event EventHandler FolddownParamsChangedAndApplied
        {
            add => handlersWithApply += value;
            remove => handlersWithApply -= value;
        }
        /// <summary>
        /// Both events get this instance as sender and EventArgs.Empty, and the null-conditional
        /// calls skip an event that has no subscribers. If a handler of the first event throws, the
        /// second event is not raised.
        /// </summary>
        private void SaveAspect()
        {
            handlers?.Invoke(this, EventArgs.Empty);
            handlersWithApply?.Invoke(this, EventArgs.Empty);
        }
    }
}
