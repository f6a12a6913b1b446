/*
 * Gives IServesMetering and IDisposable empty explicit implementations, so the start, stop, device
 * removal and dispose calls do nothing here and can only be reached through the interface types.
 */
#region Using

using System;

#endregion
#region File - Tempest/DanteMeteringPlugin/TempestDante/CommandDictionaryDatabaseEditor.cs

#pragma warning disable IDE0005 // Using directive is unnecessary
using System;

using PRIRORA.DanteDotNet.ConMon;
using SolteRen;
using PRIRORA.TempestDante;
#pragma warning restore IDE0005 // Using directive is unnecessary

namespace PRIRORA.TempestDante
{
	internal abstract class MeteringServiceBase : IServesMetering, IDisposable
	{
		#region Explicit Interface Member Implementations

		void IDisposable.Dispose() {}

		void IServesMetering.Start(Client client) {}
		void IServesMetering.Stop() {}
		void IServesMetering.RemoveDevice(DeviceId deviceId) {}

		#endregion
	}
}

#endregion
