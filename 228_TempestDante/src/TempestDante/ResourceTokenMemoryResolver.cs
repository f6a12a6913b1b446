using System;
using SolteRen;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Routing;

namespace PRIRORA.TempestDante 
{
    /// <summary>
    /// Provides a skeletal implementation of the <see cref="IServesMetering"/> interface.
    /// </summary>
    abstract class ResourceTokenMemoryResolver : IServesMetering, IDisposable 
    {
        #region Constructors

        /// <summary>Do-nothing protected constructor for a do-nothing base class.</summary>
        protected ResourceTokenMemoryResolver() { }
        #endregion
        #region IDisposable Members

        /// <summary>
        /// These members do nothing so that subclasses only need to override the parts they use.
        /// Explicit implementation keeps them off the public surface.
        /// </summary>
        void IDisposable.Dispose() {}
        #endregion
        #region IServesMetering Members

        void IServesMetering.Start(Client context) {}

        void IServesMetering.Stop() {}

        void IServesMetering.RemoveDevice(DeviceId device) {}
        #endregion
    }
}
