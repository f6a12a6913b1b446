/*
 * Owns at most one Recorder, built on attach and disposed on detach, and keeps its name and any
 * pending settings so they can be applied when a recorder arrives. Settings changes are reported
 * through the handler given at construction: the full settings on attach, and single-field deltas
 * when the recorder raises change events. Access to the recorder and pending settings is
 * serialised by one lock.
 */
#region Imports

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.LiveRecorder
{
	/// <summary>
	/// Wraps a <see cref="Recorder"/> with <see cref="LiveRecorderSettings"/>.
	/// </summary>
	class RecorderController : HardwareObject
	{
		public RecorderController( LiveRecorderSettingsChangedHandler settingsChangeTarget )
		{
			m_SettingsChangeTarget = settingsChangeTarget;
		}

		/// <summary>
		/// A second call while a recorder exists does nothing. Otherwise the stored name and any
		/// pending settings are applied before the change handlers are attached.
		/// </summary>
		public void AttachRecorder( Recorder.Factory recorderFactory, IProvidesRecorderIO recorderIO )
		{
			lock( m_LockObject )
			{
				if( m_Recorder != null )
				{
					// Already active
					return;
				}

				m_Recorder = recorderFactory.BuildRecorder( recorderIO );
				m_Recorder.Name = m_RecorderName;
				ApplyNecessarySettings();

				m_Recorder.RecorderNumberChanged += HandleRecorderNumberChanged;
				m_Recorder.RehearseModeEngagedChanged += HandleRehearseModeEngagedChanged;
			}

			// Called after the lock is released, so the callback never runs while the lock is
			// held.
			CallSettingsChangeTarget( GetCurrentSettings() );
		}

		public void DetachRecorder()
		{
			lock( m_LockObject )
			{
				// Pending settings are dropped even when no recorder exists, so they do not carry
				// over to a later attach.
				m_SettingsToApply = null;

				if( m_Recorder == null )
				{
					// Already not active
					return;
				}

				m_Recorder.Dispose();
				m_Recorder = null;
			}
		}

		public void SetRecorderName( string name )
		{
			// The name is stored even without a recorder, so a later AttachRecorder applies it.
			m_RecorderName = name;

			lock( m_LockObject )
			{
				if( m_Recorder != null )
				{
					m_Recorder.Name = m_RecorderName;
				}
			}
		}

		public LiveRecorderSettings GetCurrentSettings()
		{
			lock( m_LockObject )
			{
				if( m_Recorder == null )
				{
					return null;
				}

				return new LiveRecorderSettings()
				{
					RecorderNumber = m_Recorder.RecorderNumber,
					RehearseModeEngaged = m_Recorder.RehearseModeEngaged
				};
			}
		}

		/// <summary>
		/// Without a recorder the settings are kept and false is returned. For example,
		/// ApplySettings with RecorderNumber 3 before attach returns false, and AttachRecorder
		/// later sets number 3.
		/// </summary>
		public bool ApplySettings( LiveRecorderSettings settings )
		{
			lock( m_LockObject )
			{
				m_SettingsToApply = settings;
				return ApplyNecessarySettings();
			}
		}

		/// <summary>
		/// Expects the caller to hold the lock. Null fields leave the recorder's value unchanged.
		/// </summary>
		private bool ApplyNecessarySettings()
		{
			if( m_Recorder == null || m_SettingsToApply == null )
			{
				// No Recorder or no Settings to apply
				return false;
			}

			if( m_SettingsToApply.RecorderNumber.HasValue )
			{
				m_Recorder.RecorderNumber = m_SettingsToApply.RecorderNumber.Value;
			}

			if( m_SettingsToApply.RehearseModeEngaged.HasValue )
			{
				m_Recorder.RehearseModeEngaged = m_SettingsToApply.RehearseModeEngaged.Value;
			}

			// Cleared so each pending set is applied only once.
			m_SettingsToApply = null;

			return true;
		}

		private void CallSettingsChangeTarget( LiveRecorderSettings settings )
		{
			m_SettingsChangeTarget?.Invoke( settings );
		}

		private void HandleRecorderNumberChanged( object sender, IntValueEventArgs e )
		{
			Recorder recorder = sender as Recorder;
			// The delta carries only the changed field and leaves the other null.
			LiveRecorderSettings delta = new LiveRecorderSettings() { RecorderNumber = recorder.RecorderNumber };
			CallSettingsChangeTarget( delta );
		}

		private void HandleRehearseModeEngagedChanged( object sender, BoolValueEventArgs e )
		{
			Recorder recorder = sender as Recorder;
			LiveRecorderSettings delta = new LiveRecorderSettings() { RehearseModeEngaged = recorder.RehearseModeEngaged };
			CallSettingsChangeTarget( delta );
		}

		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					DetachRecorder();
					m_SettingsChangeTarget = null;
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}

		private LiveRecorderSettingsChangedHandler m_SettingsChangeTarget;
		private Recorder m_Recorder;
		private LiveRecorderSettings m_SettingsToApply;

		private readonly object m_LockObject = new object();
		private string m_RecorderName = string.Empty;
	}
}
