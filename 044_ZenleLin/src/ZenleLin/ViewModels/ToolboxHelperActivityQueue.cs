using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    internal class ToolboxHelperActivityQueue : AssignableControlAttribute
    {
        /// <summary>
        /// GPIO input controls use the "ZenleLin.GpioInput." prefix, keeping their keys apart from
        /// device keys with equal suffixes.
        /// </summary>
        public ToolboxHelperActivityQueue(string name, string keySuffix) : base(name, "ZenleLin.GpioInput." + keySuffix)
        {
        }

        public ToolboxHelperActivityQueue(string name) : this(name, name)
        {
        }
    }
}
