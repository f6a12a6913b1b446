using System;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.SystemCapabilities
{
    /// <summary>
    /// The console's system model. The model lives in its generic function (the "ConsoleModel"
    /// function the clients' capabilities viewer follows, stored in the console settings and kept
    /// to the licensed models); each model the function applies is reported through ModelChanged.
    /// </summary>
    public class SystemModel
    {
        private readonly SystemModelGenericFunction modelFunction;

        private SystemModel()
        {
            // The models of the current system family are the function's valid entries.
            modelFunction = new SystemModelGenericFunction("ConsoleModel", AssignerRegularity.PerConsole, 0, 0, this,
                Enum.GetValues(typeof(Model)).Cast<Model>().Where(model => model.IsInCurrentSystemFamily()));
        }

        public Model CurrentModel
        {
            get { return modelFunction.CurrentEnumValue.EnumValue; }
        }

        public event EventHandler ModelChanged;

        public void SetModel(Model model)
        {
            modelFunction.SetValue(EnumValueEventArgs<Model>.GetEnumValueEventArgs(model));
        }

        /// <summary>
        /// Called by the model function once it has applied a model.
        /// </summary>
        public void UpdateModel()
        {
            ModelChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
