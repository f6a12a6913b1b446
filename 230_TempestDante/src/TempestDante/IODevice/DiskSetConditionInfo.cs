/*
 * Abstract base whose IOwnershipContext implementation only gives a real answer for
 * LocalHostIsOwner. The other three interface members are implemented explicitly and throw
 * NotSupportedException. Callers using a subclass through the interface must therefore read only
 * LocalHostIsOwner.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.TempestDante.IODevice
{

    abstract class DiskSetConditionInfo : IOwnershipContext
    {

        IEnumerable<Domain> IOwnershipContext.SubjectDomains { get { throw new System.NotSupportedException(); } }


        LocalOwnershipStateDeviceParameter IOwnershipContext.LocalOwnershipStateParameter { get { throw new System.NotSupportedException(); } }
        
        
        
        IEnumerable<DeviceParameter> IOwnershipContext.ParametersSubjectToOwnership { get { throw new System.NotSupportedException(); } }


        /// <summary>
        /// Left to each subclass; this is the one interface member here that returns a value.
        /// </summary>
        public abstract bool LocalHostIsOwner { get; }
        
    }

}
