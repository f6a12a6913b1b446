/*
 * Parameter settings whose validation accepts every value, including null. As a result,
 * GetTranslatedValue never rejects an argument through this type.
 */
namespace PRIRORA.OscControl
{
    public class StringParameterSettings : OscParameterSettings
    {
        /// <inheritdoc />
        public StringParameterSettings(DeviceParameterId id, string address, string aliasAddress) : base(id, address, aliasAddress)
        {
        }

        /// <inheritdoc />
        public override bool ArgumentIsValid(object value)
        {
            return true;
        }
    }
}
