using PRIRORA.UIFramework;

namespace PRIRORA.Effects.ViewModels
{
    /// <summary>
    /// Empty View Model to represent none of the Effects Rack Types
    /// </summary>
    public class NoEffectsRackTypeViewModel : UIFramework.ViewModel
    {
    }
}
