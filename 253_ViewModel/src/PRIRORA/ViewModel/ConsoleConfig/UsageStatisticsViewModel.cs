/*
 * Holds the usage figures for one processing type. It derives UsageLevelPercentageValue as
 * NumOfEngagedInUsePaths times 100 divided by MaxAvailableDspPaths, and recomputes it whenever
 * either of those two is set. NumOfEngagedDspPaths and MaxAvailableInUsePaths are stored and
 * announced but take no part in the percentage.
 */
using System;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    public class UsageStatisticsViewModel : UIFramework.ViewModel
    {
        #region Private Fields

        private double _usageLevelPercentageValue;
        private string _processingPathsLabel;
        private int _numOfEngagedInUsePaths;
        private int _maxAvailableDspPaths;
        private int _numOfEngagedDspPaths;
        private int _maxAvailableInUsePaths;
        public event EventHandler NumOfEngagedInUsePathsChanged;

        #endregion

        #region Public Properties

        public string ProcessingPathsLabel
        {
            get { return _processingPathsLabel; }
            set { _processingPathsLabel = value; }
        }

        public double UsageLevelPercentageValue
        {
            get { return _usageLevelPercentageValue; }
            private set
            {
                _usageLevelPercentageValue = value;
                OnPropertyChanged("UsageLevelPercentageValue");
            }
        }

        /// <summary>
        /// Setting the maximum recomputes the percentage against the engaged count already stored
        /// but does not re-clamp that count. So with 8 engaged, lowering the maximum from 8 to 4
        /// gives 200 percent.
        /// </summary>
        public int MaxAvailableDspPaths
        {
            get { return _maxAvailableDspPaths; }
            set
            {
                _maxAvailableDspPaths = value;

                // A zero maximum forces 0 percent instead of dividing by zero, which with doubles
                // would give infinity or NaN.
                if (MaxAvailableDspPaths == 0) { UsageLevelPercentageValue = 0; } 
                else
                {
                    UsageLevelPercentageValue = ((double)NumOfEngagedInUsePaths * 100) / (double)MaxAvailableDspPaths;
                }

                OnPropertyChanged("MaxAvailableDspPaths");
            }
        }

        public int NumOfEngagedInUsePaths
        {
            get { return _numOfEngagedInUsePaths; }
            set
            {
                // Values above MaxAvailableDspPaths are capped to it, so the maximum should be set
                // first. With a maximum of 12, a value of 15 stores 12, while a value of 3 stores
                // 3 and gives 25 percent. Negative values pass through unchanged.
                if (value > MaxAvailableDspPaths)
                    _numOfEngagedInUsePaths = MaxAvailableDspPaths;
                else
                    _numOfEngagedInUsePaths = value;

                if (MaxAvailableDspPaths == 0)
                {
                    UsageLevelPercentageValue = 0;
                }
                else
                {
                    UsageLevelPercentageValue = ((double) NumOfEngagedInUsePaths*100)/(double) MaxAvailableDspPaths;
                }

                OnPropertyChanged("NumOfEngagedInUsePaths");
                // Raised after the property change on every set, even when the stored value did
                // not change.
                OnNumOfEngagedInUsePathsChanged();
            }
        }

        public int NumOfEngagedDspPaths
        {
            get { return _numOfEngagedDspPaths; }
            set
            {
                _numOfEngagedDspPaths = value;
                OnPropertyChanged("NumOfEngagedDspPaths");
            }
        }

        public int MaxAvailableInUsePaths
        {
            get { return _maxAvailableInUsePaths; }
            set
            {
                _maxAvailableInUsePaths = value;
                OnPropertyChanged("MaxAvailableInUsePaths");
            }
        }

        #endregion

        #region Constructor 

        public UsageStatisticsViewModel(ProcessingTypeName channelProcessingType)
        {
            // Enum.GetName returns null for a value that is not a defined member, which leaves the
            // label null.
            ProcessingPathsLabel = Enum.GetName(typeof(ProcessingTypeName), channelProcessingType);
        }

        #endregion

        #region Event Dispatching

        // Create the OnNumOfEngagedInUsePathsChanged method to raise the event
        protected virtual void OnNumOfEngagedInUsePathsChanged()
        {
            var handler = NumOfEngagedInUsePathsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
