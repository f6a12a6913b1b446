using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using System;

namespace GraphicsAssigner
{
    /// <summary>
    /// Defines a menu entry. Unless the menu cache receives valid information about the menu entry and is supported this information will not appear on any of the client displays
    /// </summary>
    internal class MenuItemSerializerConditionInfo
    {
        private ConfigInvokerConditionInfo mConfig;
        private SelectSwitchManager.SelectSwitchMode mSwitchMode;
        private string mText;
        private AssignerFunctionLocation mFunctionLocation;
        private int mIndex;
        private bool mLocalMonriVPageIsDisplayed;
        private SelectSwitchManager.DeAssignSelectSwitchFn mDeAssignFn;
        private SelectSwitchManager.IsInvalidRegularityRegularAssignment mIsInvalidRegularityRegularAssignmentFn;

        /// <summary>
        /// Constructor for a menu entry
        /// </summary>
        /// <param name="name">Name of the function this entry assigns</param>
        /// <param name="index">Index of this menu setting</param>
        /// <param name="pageIsDisplayed">Whether the page of this entry is displayed</param>
        /// <param name="type">How the select switch is supposed to act</param>
        /// <param name="location">Where the function is located</param>
        /// <param name="removeFn">Called to de-assign the select switch</param>
        /// <param name="isInvalidRegularityRegularAssignmentFn">Tells whether a regularity and regular are an invalid assignment</param>
        public MenuItemSerializerConditionInfo(string name, int index, bool pageIsDisplayed, SelectSwitchManager.SelectSwitchMode type,
            AssignerFunctionLocation location, SelectSwitchManager.DeAssignSelectSwitchFn removeFn = null, SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegularAssignmentFn = null)
        {
            mIndex = index;
            // No switch is linked until LastSwitchPressed is set.
            mConfig = null;
            mText = name;
            mSwitchMode = type;
            mLocalMonriVPageIsDisplayed = pageIsDisplayed;
            mFunctionLocation = location;
            // Both callbacks may be null. With no validity callback, no position is ever treated
            // as invalid.
            mDeAssignFn = removeFn;
            mIsInvalidRegularityRegularAssignmentFn = isInvalidRegularityRegularAssignmentFn;
        }

        public ConfigInvokerConditionInfo LastSwitchPressed
        {
            get { return mConfig; }
            set { mConfig = value; }
        }

        public SelectSwitchManager.SelectSwitchMode SelectMode
        {
            get { return mSwitchMode; }
            private set { mSwitchMode = value; }
        }

        public string FunctionName
        {
            get { return mText; }
            private set { mText = value; }
        }

        public AssignerFunctionLocation FunctionLocation
        {
            get { return mFunctionLocation; }
            private set { mFunctionLocation = value; }
        }

        public int Index
        {
            get { return mIndex; }
            private set { mIndex = value; }
        }

        /// <summary>
        /// The name does not fit the value: this returns the pageIsDisplayed flag given to the
        /// constructor.
        /// </summary>
        public bool GetSelectFunction
        {
            get { return mLocalMonriVPageIsDisplayed; }
            private set { mLocalMonriVPageIsDisplayed = value; }
        }

        public SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction
        {
            get { return mDeAssignFn; }
            private set { mDeAssignFn = value; }
        }

        public SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular
        {
            get { return mIsInvalidRegularityRegularAssignmentFn; }
            private set { mIsInvalidRegularityRegularAssignmentFn = value; }
        }

        /// <summary>
        /// Used to remove this function when function regular is invalid
        /// </summary>
        public bool ListPane(RegularAndRegularity tilePosition)
        {
            return IsInvalidRegularityRegular != null && IsInvalidRegularityRegular(tilePosition.Regularity, tilePosition.Regular);
        }
    }
}
