using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    internal class SolutionEventArgsSymbolSite : AssignableControlAttribute
    {
        /// <summary>
        /// The path is prefixed with "ZenleLin.GpioInput.", so path "State" yields
        /// "ZenleLin.GpioInput.State".
        /// </summary>
        public SolutionEventArgsSymbolSite(string name, string path) : base(name,string.Concat("ZenleLin.GpioInput.",path ))
        {
        }

        /// <summary>
        /// Without a path, the name is reused.
        /// </summary>
        public SolutionEventArgsSymbolSite(string name) : this(name,name)
        {
        }
    }
}
