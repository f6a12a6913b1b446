/*
 * The class is abstract with a protected constructor, so only subclasses can be created. Every
 * member, Dispose included, is implemented explicitly and can be reached only through
 * IServesMetering or IDisposable.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using SolteRen;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.TempestDante;

    /// <summary>
    /// <see cref="IServesMetering"/> that does nothing.
    /// </summary>
    internal abstract class PaneSerializerActivityService : IServesMetering
    {
        protected PaneSerializerActivityService()
        {
        }

        void IDisposable.Dispose()
        {
        }

        void IServesMetering.Start(Client client)
        {
        }

        void IServesMetering.Stop()
        {
        }

        void IServesMetering.RemoveDevice(DeviceId deviceId)
        {
        }
    }
}
