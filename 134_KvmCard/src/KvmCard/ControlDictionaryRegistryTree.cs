using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace KvmCard
{
    /// <summary>
    /// <P>
    /// Defines the KVM Connection function within the ASSIGNER networking environment.
    /// </P>
    /// </summary>
    /// <seealso cref="AssignerFunction"/>
    public class ControlDictionaryRegistryTree : AssignerFunction
    {
        #region Constructors
        /// <summary>
        /// <p>
        /// Constructor Initialises the KVMConnection function within the ASSIGNER networking environment.
        /// </p>
        /// </summary>
        public ControlDictionaryRegistryTree()
            : base("KVM Connection Function",
                 AssignerRegularity.Three,
                 AssignerRegularityHelper.Min(AssignerRegularity.Three),
                 0,
                 DisplayAs.KvmSerial,
                 null,
                 InputValidity.Two,
                 OutputValidity.Two,
                 DisplayUnits.One,
                 LedColourType.Off,
                 true)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// <p>
        /// Ignores any input value.
        /// </p>
        /// </summary>
        /// <param name="e">Value of the input</param>
        protected override void Input(ValueEventArgs e)
        {
            //Intentionaly Left Blank
        }
        #endregion
    }
}
