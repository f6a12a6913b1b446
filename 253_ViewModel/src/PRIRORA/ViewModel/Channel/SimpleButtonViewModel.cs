namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// A plain button's view model: it holds no assigner control; what the button shows is set by
    /// the class built on it (the path colour button's colour).
    /// </summary>
    public class SimpleButtonViewModel : UIFramework.ViewModel
    {
    }
}
