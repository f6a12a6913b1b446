using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    internal class StreamListSymbolSite : AssignableControlAttribute
    {
        /// <summary>
        /// The path is prefixed with "ZenleLin.Device.", so path "Gain" yields
        /// "ZenleLin.Device.Gain".
        /// </summary>
        public StreamListSymbolSite(string name, string path) : base(name, string.Concat("ZenleLin.Device.", path))
        {
        }

        /// <summary>
        /// The name doubles as the path.
        /// </summary>
        public StreamListSymbolSite(string name) : this(name, name)
        {
        }
    }
}
