/*
 * An abstract base that gives empty, explicit implementations of IServesMetering and IDisposable,
 * so derived types satisfy both interfaces without metering anything. These members can be reached
 * only through an interface reference.
 */
#region Using Directives

using System;

using SolteRen;

using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante;

#endregion

namespace PRIRORA.TempestDante
{
    /// <summary>
    ///   Provide a do-nothing implementation of <see cref="IServesMetering" />.
    /// </summary>
    internal abstract class BrowsingComponent : IServesMetering, IDisposable
    {
        #region IDisposable Members

        void IDisposable.Dispose()
        {
        }

        #endregion

        #region IServesMetering Members

        void IServesMetering.Start( Client meteringClient )
        {
        }

        void IServesMetering.Stop()
        {
        }

        void IServesMetering.RemoveDevice( DeviceId deviceId )
        {
        }

        #endregion

    }
}
