/*
 * Holds the selected state, visibility, enabled state and code of one soft-key button. Of these,
 * only Visibility and IsEnabled raise PropertyChanged, and only when the new value differs from
 * the stored one.
 */
using System.Windows;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework
{
    /// <summary>
    /// Stores information about soft key button configuration used in BindingData.ButtonConfiguration.
    /// </summary>
    public class OutputRegularityButtonConfiguration: PropertyChangedBase
    {
        private bool m_isSelected;
        private string m_configurationCode;
        private Visibility m_visibility;
        private bool m_isEnabled;

        /// <summary>
        /// Must have a public default constructor for it to work with its use in GenericKeyFunction.FocusConfigurator
        /// </summary>
        public OutputRegularityButtonConfiguration()
        {}

        public OutputRegularityButtonConfiguration(bool isSelected, Visibility visibility, bool isEnabled, string configurationCode)
        {
            // Assigning through the properties means that passing Collapsed or true raises
            // notifications, while Visible and false, the field defaults, raise none.
            IsSelected = isSelected;
            Visibility = visibility;
            IsEnabled = isEnabled;
            ConfigurationCode = configurationCode;
        }

        /// <summary>
        /// IsSelected and ConfigurationCode raise no PropertyChanged, so a bound view is not told
        /// when they change.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set { m_isSelected = value; }
        }
        public string ConfigurationCode
        {
            get { return m_configurationCode; }
            set { m_configurationCode = value; }
        }
        public Visibility Visibility
        {
            get { return m_visibility; }
            set
            {
                // Returning on an equal value keeps repeated assignments from raising
                // PropertyChanged.
                if( value == m_visibility )
                    return;
                m_visibility = value;
                OnPropertyChanged("Visibility");
            }
        }
        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                if( value == m_isEnabled )
                    return;
                m_isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
