/*
 * MEF export whose MeteringIsEnabled is always false and whose HeavyweightController is always
 * true.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    [Export ( typeof ( ISpecifiesEnvironmentConfiguration ) )]
    internal sealed class SolutionTreeRegistryTree : ISpecifiesEnvironmentConfiguration
    {
        public SolutionTreeRegistryTree()
        {
        }

        #region ISpecifiesEnvironmentConfiguration Members

        public bool MeteringIsEnabled
        {
            get { return false; }
        }

        public bool HeavyweightController
        {
            get { return true; }
        }

        #endregion
    }
}
