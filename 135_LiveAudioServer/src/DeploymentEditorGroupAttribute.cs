/*
 * Exported through MEF as IRequestsGlobalRenraTroTxBuffering, it copies the injected
 * SnapshotRecallStateReporter's SnapshotIsBeingRecalled flag into RequestedState. The request is
 * therefore on while a snapshot recall is reported as running, and RequestedStateChanged fires
 * only on real transitions.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
	[Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
	internal sealed class DeploymentEditorGroupAttribute : IRequestsGlobalRenraTroTxBuffering
	{
		private bool m_RequestedState;

		[ImportingConstructor]
		private DeploymentEditorGroupAttribute(SnapshotRecallStateReporter snapshotRecallStateReporter)
		{
			// RequestedState stays false until this event first fires, because the reporter's
			// current value is not read here.
			snapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += HandleSnapshotIsBeingRecalledChanged;
		}

		public bool RequestedState
		{
			get { return m_RequestedState; }
			private set
			{
				if (m_RequestedState == value)
				{
					return;
				}
				m_RequestedState = value;
				OnRequestedStateChanged();
			}
		}

		public event EventHandler RequestedStateChanged;

		private void OnRequestedStateChanged()
		{
			var handler = RequestedStateChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void HandleSnapshotIsBeingRecalledChanged(object sender, EventArgs e)
		{
			// The sender must be a SnapshotRecallStateReporter, or the cast throws
			// InvalidCastException.
			RequestedState = ((SnapshotRecallStateReporter) sender).SnapshotIsBeingRecalled;
		}
	}
}
