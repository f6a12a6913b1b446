using System;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// Tells of a domain's aliasing changed.
    /// </summary>
    public class AliasingConfigurationEventArgs : EventArgs
    {
        public AliasingConfigurationEventArgs(AliasingConfiguration aliasingConfiguration)
        {
            AliasingConfiguration = aliasingConfiguration;
        }

        public AliasingConfiguration AliasingConfiguration { get; private set; }
    }
}
