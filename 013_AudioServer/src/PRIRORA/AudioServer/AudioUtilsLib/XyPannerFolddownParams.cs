/*
 * Holds seven fold-down gain settings, each starting at 10^-0.15 (about 0.708, which is -3 dB as
 * an amplitude ratio), and notifies listeners when any of them changes. Every setter compares the
 * new value with the stored one. Only on a change does it store the value and raise
 * FolddownParamsChanged, followed by FolddownParamsChangedAndApplied, synchronously on the
 * setter's thread. Setting several gains therefore raises both events once for each gain that
 * actually changed.
 */
using System;

namespace PRIRORA.AudioServer.AudioUtilsLib
{
    public class XyPannerFolddownParams : global::AudioServer.SymbolHelper
    {
        private static readonly double DefaultGain;

        static XyPannerFolddownParams()
        {
            DefaultGain = Math.Pow(10.0, -0.15);
        }

        private double centreGain = DefaultGain;
        private double surroundGain = DefaultGain;
        private double sideToFrontGain = DefaultGain;
        private double sideToRearGain = DefaultGain;
        private double topGain = DefaultGain;
        private double surroundFolddownOverallGain = DefaultGain;
        private double stereoFolddownOverallGain = DefaultGain;

        public double CentreGain
        {
            get { return (centreGain); }
            // An equal value is ignored, so reassigning the same gain raises nothing; NaN never
            // compares equal, so assigning NaN raises the events every time.
            set
            { 
                if (centreGain != value)
                {
                    centreGain = value;
                    OnFolddownParamsChanged();
                }
            }
        }

        public double SurroundGain
        {
            get { return (surroundGain); }
            set
            {
                if (surroundGain != value)
                {
                    surroundGain = value;
                    OnFolddownParamsChanged();
                }
            }
        }

        public double SideToFrontGain
        {
            get { return (sideToFrontGain); }
            set
            {
                if (sideToFrontGain != value)
                {
                    sideToFrontGain = value;
                    OnFolddownParamsChanged();
                }
            }
        }

        public double SideToRearGain
        {
            get { return (sideToRearGain); }
            set
            {
                if (sideToRearGain != value)
                {
                    sideToRearGain = value;
                    OnFolddownParamsChanged();
                }
            }
        }

        public double TopGain
        {
            get { return (topGain); }
            set
            {
                if (topGain != value)
                {
                    topGain = value;
                    OnFolddownParamsChanged();
                }
            }
        }

        public double SurroundFolddownOverallGain
        {
            get { return (surroundFolddownOverallGain); }
            set
            {
                if (surroundFolddownOverallGain != value)
                {
                    surroundFolddownOverallGain = value;
                    OnFolddownParamsChanged();
                }
            }
        }

        public double StereoFolddownOverallGain
        {
            get { return (stereoFolddownOverallGain); }
            set
            {
                if (stereoFolddownOverallGain != value)
                {
                    stereoFolddownOverallGain = value;
                    OnFolddownParamsChanged();
                }
            }
        }

        public event EventHandler FolddownParamsChanged;


        /// <summary>
        /// Private backing delegate for the public event with explicit accessors; raising goes
        /// through this field.
        /// </summary>
        event EventHandler folddownParamsChangedAndApplied;

        public event EventHandler FolddownParamsChangedAndApplied
        {
            add
            {
                    folddownParamsChangedAndApplied += value;
            }
            remove
            {
                    folddownParamsChangedAndApplied -= value;
            }
        }

        /// <summary>
        /// All FolddownParamsChanged handlers run before any FolddownParamsChangedAndApplied
        /// handler; an exception thrown by a handler of the first event stops the second from being
        /// raised.
        /// </summary>
        private void OnFolddownParamsChanged()
        {
            FolddownParamsChanged?.Invoke(this, EventArgs.Empty);

            folddownParamsChangedAndApplied?.Invoke(this, EventArgs.Empty);
        }
    }
}
