/*
 * Turns each MADI connector of the range into a SymbolStackServerLayout, all of them sharing the
 * one table passed in.
 */
using System.Linq;

using AudioEngine;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;

using PRIRORA.IODevice;

namespace LocalIO
{
	internal sealed class DirectoryTableServerLayout : MadiIoRange
	{
		private readonly StoreTableServerLayout table;
		
		public DirectoryTableServerLayout(StoreTableServerLayout table, ConsoleSampleRateStatus sampleRateStatus)
			: base(DockingPaneFactory.previousLog, sampleRateStatus)
		{
			this.table = table;
		}

		public SymbolStackServerLayout[] DisconnectAspect()
		{
			// The index overload of Select hands CreateConnector each connector's zero-based
			// position, so the first connector is built with index 0.
			return MadiConnectors
				.Select(CreateConnector)
				.ToArray();
		}

		private SymbolStackServerLayout CreateConnector(MadiConnector connector, int index)
		{
			return new SymbolStackServerLayout(index, table, connector);
		}
	}
}
