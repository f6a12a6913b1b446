/*
 * Abstract base whose ShowDeployment and EditSolution both yield empty sequences (only
 * EditSolution can be overridden), whose ClearAssembly throws NotSupportedException for any index,
 * and which leaves AllocateProcess to subclasses.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace AudioServer
{
    internal abstract class BitmapEventArgs : RegistryService
    {
        public IEnumerable<ServerManager> ShowDeployment
        {
            get { yield break; }
        }

        public virtual IEnumerable<RegistryService> EditSolution
        {
            get { yield break; }
        }

        public IProvidesParameterControl ClearAssembly(int index)
        {
            throw new NotSupportedException();
        }

        public abstract RegistryService AllocateProcess(int index);
    }
}
