/*
 * Shared export of the parameter-control registry keyed by DSP dests. It is also published through
 * a static Instance that only the constructor sets, so Instance is null until composition creates
 * the part.
 */
using System.ComponentModel.Composition;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.ConsoleIO.Control
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DspDestParameterControlRegistry : ParameterControlRegistry<IDspDest>
    {
        static DspDestParameterControlRegistry instance;

        [ImportingConstructor]
        DspDestParameterControlRegistry()
        {
            Instance = this;
        }

        public static DspDestParameterControlRegistry Instance
        {
            get { return instance; }
            private set { instance = value;}
        }
    }
}
