using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The class in the list of classes that make up the Dante command line component.
    /// </summary>
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class DanteCommandComponent : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        [ImportingConstructor]
        public DanteCommandComponent()
        {
            TraceConstruction();

            // Why isn't this a local variable?  Because it needs to react to imports arriving.
            Singleton<Interp>.Instance.AddCmd(this.source);
        }

        /// <summary>
        /// Runs once imports are satisfied; the base call comes first, before Components is
        /// enumerated.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // ReSharper disable once BaseMethodCallWithDefaultParameter
            base.HandleImportsSatisfied();

            // Each imported command attaches itself under the DANTE level, so commands that arrive
            // later still land in the level the interpreter already holds.
            foreach (ICommand candidate in Components)
            {
                // Tell each command where it should be added.
                candidate.AddToLevel(this.source);
            }
        }

        /// <summary>
        /// Log that this component has been constructed.
        /// </summary>
        public void TraceConstruction() => this.TraceConstructionExtension();

        /// <summary>
        /// One level is shared by the interpreter and every imported command, so it is created with
        /// the instance and never replaced.
        /// </summary>
        private readonly CmdLevel source = new CmdLevel("DANTE", "Dante diagnostics.");
    }
}
