using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    internal class ActionSiteActivityQueue : AssignableControlAttribute
    {
        /// <summary>
        /// The key is "ZenleLin.Device." plus keySuffix, so a suffix of "Gain" yields
        /// "ZenleLin.Device.Gain".
        /// </summary>
        public ActionSiteActivityQueue(string name, string keySuffix) : base(name, "ZenleLin.Device." + keySuffix)
        {
        }

        public ActionSiteActivityQueue(string name) : this(name, name)
        {
        }
    }
}
