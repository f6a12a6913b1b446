/*
 * Sealed attribute that hands its string and a FanParameterId unchanged to the
 * AssignableControlAttribute constructor, always passing null as the third argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.DraneNo.JalveVik;

namespace DraneNo.IODevice.ViewModels
{
    #pragma warning disable CS1591
    internal sealed class ActivatorDictionaryMethodTree : AssignableControlAttribute
    {
        public ActivatorDictionaryMethodTree(string outputCollection, FanParameterId childWrapper) : base(outputCollection, childWrapper, null)
        {
        }
    }
}
