using PRIRORA.NetworkTypes.OSC;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;

namespace PRIRORA.SetupMenu.ViewModels.Live.ExternalControl
{
    /// <summary>
    /// Editable row for one OSC parameter. ISelectsColour lets a colour picker read ValidColours
    /// and CurrentSelection.
    /// </summary>
    public sealed class OscParameterViewModel
        : UIFramework.ViewModel
        , ISelectsColour
    {
        private static readonly ReadOnlyObservableCollection<LedColourType> s_validColourNames;
        private static readonly HashSet<LedColourType> s_invalidColours;

        private string label;
        private string address;
        private float min;
        private float max;
        private int id;
        private ParameterType parameterType;
        private OscDataType dataType;
        private LedColourType colour;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="label">The display name of the parameter</param>
        /// <param name="address">The OSC address of this parameter</param>
        /// <param name="min">The minimum value for the parameter</param>
        /// <param name="max">The maximum value for the parmeeter</param>
        /// <param name="id">Parameter id</param>
        /// <param name="parameterType">The type of parameter</param>
        /// <param name="dataType">The data type of this parameter</param>
        public OscParameterViewModel(string label, string address, float min, float max, int id, ParameterType parameterType, OscDataType dataType, LedColourType colour)
        {
            // Each setter raises PropertyChanged, but no owner handler is attached yet during
            // construction, so no pending check runs.
            Label = label;
            Address = address;
            Min = min;
            Max = max;
            Id = id;
            ParameterType = parameterType;
            DataType = dataType;
            Colour = colour;
        }

        /// <summary>
        /// Built once for all instances. The list holds every LedColourType except None and
        /// MAX_ENTRIES, in the order Enum.GetValues returns them.
        /// </summary>
        static OscParameterViewModel()
        {
            s_invalidColours = new HashSet<LedColourType>() { LedColourType.NotSet };
            ObservableCollection<LedColourType> validColours = new ObservableCollection<LedColourType>();
            foreach (LedColourType colour in Enum.GetValues(typeof(LedColourType)))
            {
                if (!s_invalidColours.Contains(colour))
                    validColours.Add(colour);
            }

            s_validColourNames = new ReadOnlyObservableCollection<LedColourType>(validColours);
        }

        /// <summary>
        /// Parameter label
        /// </summary>
        public string Label
        {
            get => label;
            set
            {
                label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        /// <summary>
        /// Parameter OSC address
        /// </summary>
        public string Address
        {
            get => address;
            set
            {
                address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        /// <summary>
        /// Minimum value for the parameter
        /// </summary>
        public float Min
        {
            get => min;
            set
            {
                min = value;
                OnPropertyChanged(nameof(Min));
            }
        }

        /// <summary>
        /// Maximum value for the parameter
        /// </summary>
        public float Max
        {
            get => max;
            set
            {
                max = value;
                OnPropertyChanged(nameof(Max));
            }
        }

        /// <summary>
        /// Parameter Id
        /// </summary>
        public int Id
        {
            get => id;
            set
            {
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Type of parameter
        /// </summary>
        public ParameterType ParameterType
        {
            get => parameterType;
            set
            {
                parameterType = value;
                OnPropertyChanged(nameof(ParameterType));
            }
        }

        /// <summary>
        /// Data type of the parameter
        /// </summary>
        public OscDataType DataType
        {
            get => dataType;
            set
            {
                dataType = value;
                OnPropertyChanged(nameof(DataType));
            }
        }

        /// <summary>
        /// Parameter colour
        /// </summary>
        public LedColourType Colour
        {
            get => colour;
            set
            {
                colour = value;
                OnPropertyChanged(nameof(Colour));
                // CurrentSelection mirrors Colour, so both must be notified for the picker to
                // update.
                OnPropertyChanged(nameof(CurrentSelection));
            }
        }

        /// <summary>
        /// Currently selected option
        /// </summary>
        public LedColourType CurrentSelection => Colour;

        /// <summary>
        /// The values colours that can be selected
        /// </summary>
        public ReadOnlyObservableCollection<LedColourType> ValidColours => s_validColourNames;

        /// <summary>
        /// Select the given colour
        /// </summary>
        /// <param name="colour">The new colour</param>
        public void SelectColour(LedColourType colour)
        {
            // There is no check against ValidColours, so None or MAX_ENTRIES can be assigned
            // through this method.
            Colour = colour;
        }

        /// <summary>
        /// Convert the current state to a OscDeviceParameterData struct
        /// </summary>
        public OscDeviceParameterData ToOscDeviceParameterData()
        {
            // The argument order differs from the constructor: Colour comes before Min, Max and
            // Id.
            return new OscDeviceParameterData(Label, Address, ParameterType, DataType, Colour, Min, Max, Id);
        }
    }
}
