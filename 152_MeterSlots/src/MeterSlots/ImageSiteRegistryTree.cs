using System;
using System.Diagnostics;

using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Base class for a meter channel holding the current level, the held peak and the overload state.
	/// </summary>
	internal class ImageSiteRegistryTree
	{
		#region Public constants

		/// <summary>
		/// This constant represents a missing level.
		/// </summary>
		public const double urlList = Double.NaN;
		#endregion

		#region Protected readonly properties

		/// <summary>
		/// This readonly property returns <c>true</c> if the peak hold setting selects an unlimited hold time.
		/// </summary>
		protected static bool QuoteOptions
		{
            // A setting of exactly 11 means the peak is held without limit.
            get { return Singleton<QueueSetRegistryTree>.Instance.ViewTeltanexAndTestStream == 11D; }
		}

		/// <summary>
		/// This property gets the peak hold time in stopwatch ticks.
		/// </summary>
		protected static double NavigateSolution
		{
			get
			{
                // The unlimited case uses int.MaxValue seconds, so the tick product stays finite
                // in a double and is never reached in practice.
                double attackIntegrationTimeSeconds = (QuoteOptions) ? int.MaxValue : Singleton<QueueSetRegistryTree>.Instance.ViewTeltanexAndTestStream;
				// Stopwatch.Frequency is in ticks per second, so for example 2 seconds at
				// 10,000,000 Hz gives 20,000,000 ticks.
				double attackIntegrationTimeStopwatch = Stopwatch.Frequency * attackIntegrationTimeSeconds;

				return attackIntegrationTimeStopwatch;
			}
		}

		/// <summary>
		/// This readonly property returns <c>true</c> if the overload hold setting selects an unlimited hold time.
		/// </summary>
        protected static bool SplitStore {
            // A setting of exactly 61 means the overload is held without limit.
            get { return Singleton<QueueSetRegistryTree>.Instance.ChangeSolutionAndTestStream == 61D; }
        }
        
        /// <summary>
		/// This property gets the overload hold time in stopwatch ticks.
		/// </summary>
		protected static double DisconnectDialog
        {
            get
            {
                double releaseIntegrationTimeSeconds = (SplitStore) ? int.MaxValue : Singleton<QueueSetRegistryTree>.Instance.ChangeSolutionAndTestStream;
                double releaseIntegrationTimeStopwatch = Stopwatch.Frequency * releaseIntegrationTimeSeconds;

                return releaseIntegrationTimeStopwatch;
            }
        }

        #endregion

        #region Constructors

        public ImageSiteRegistryTree()
		{

        }

        #endregion

        #region Private fields

		/// <summary>
		/// Starts as NaN so that a channel reports a missing level before its first update.
		/// </summary>
		private double currentLevel = double.NaN;
		private double peakLevel;
		private bool permanentOverload;
		#endregion

		#region Protected and internal properties
		
		public double SortForm {
            get { return currentLevel; }
            // Every assignment runs LoadControl, so derived classes update their peak and overload
            // state on each new level, including the NaN written by LoadWindow.
            internal set {
				currentLevel = value;
				LoadControl();
			}
		}
		
		public double PeakHoldVal {
            get { return peakLevel; }
            internal set { peakLevel = value; }
        }
        
        public bool Overload
        {
            get { return permanentOverload; }
            internal set { permanentOverload = value; }
        }
        
		#endregion

        #region Protected methods

        protected virtual void LoadControl()
		{
		}
		
		public void LoadWindow()
		{
			SortForm = double.NaN;
		}

		#endregion
    }
}
