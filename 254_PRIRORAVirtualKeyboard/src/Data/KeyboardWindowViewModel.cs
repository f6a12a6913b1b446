/*
 * Sets up a view model with one string assigner child for the keyboard input language culture. It
 * builds the child with per-console scope and binds it to the network function id passed in.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.VirtualKeyboard.Data
{
    public class KeyboardWindowViewModel : ContainerViewModel
    {
        private readonly StringAssignerControlViewModel keyboardInputLanguageCulture;

        public KeyboardWindowViewModel(NetworkFunctionId keyboardInputLanguageFuncId)
        {
            AddChildren(keyboardInputLanguageCulture = new StringAssignerControlViewModel {});
            KeyboardInputLanguageCulture.BuildAssignerControl(new AssignerScope{Regularity = AssignerRegularity.PerConsole}, "KeyboardInputLanguageCulture");
            // The function id is bound only here in the constructor, so it stays fixed for the
            // view model's lifetime.
            KeyboardInputLanguageCulture.AssignControlToFunction(keyboardInputLanguageFuncId);
        }

        public StringAssignerControlViewModel KeyboardInputLanguageCulture => keyboardInputLanguageCulture;
    }
}
