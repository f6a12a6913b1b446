/*
 * A single shared composition part, exported both as itself and as FileListServerLayout. Its
 * constructor stores the instance in a static property so that code outside composition, such as
 * the PARAMControl command, can reach the same registry.
 */
using System.ComponentModel.Composition;
using DspIO;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(FileListServerLayout))]
    [Export]
    public sealed class DspDestParameterControlRegistry : ParameterControlRegistry<ActionEventArgs>, FileListServerLayout
    {
        [ImportingConstructor]
        private DspDestParameterControlRegistry()
        {
            // Until this runs, Instance returns null.
            Instance = this;
        }

        private static DspDestParameterControlRegistry s_instance;

        /// <summary>
        /// Returns the static instance of this class.
        /// </summary>
        public static DspDestParameterControlRegistry Instance
        {
            get { return s_instance; }
            private set { s_instance = value; }
        }
    }
}
