/*
 * Holds a stereo monitoring processing resource for a plugin block with two inputs and two
 * outputs. DisposeMenu takes a StereoMonitoringProcess from AddCommand.StereoMonitorings, and
 * SaveFunction hands it back. Both run under the cancelList lock and store the resource in the
 * shared messageList field through BuildBookmark.
 */
using System;

using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	/// <summary>
	/// Manages DSP resource for functional block plugin
	/// </summary>
	class ProjectResolver : PluginTable
	{
		#region Construction
		public ProjectResolver(AssignerRegularity regularity, int number, AutoSection autoSection)
			: base(regularity, number, autoSection, "StereoMonitoring", LedColourType.NotSet)
		{
		}
		#endregion

		#region Events

		#endregion
		#region Public Declarations
		public override Int32 NumOutputs
		{
			get { return 2; }
		}

		public override Int32 NumInputs
		{
			get { return 2; }
		}
		#endregion

		#region Public Properties
		#endregion

		#region Private Fields
		#endregion

		#region Device Properties
		public StereoMonitoringProcess BuildBookmark
		{
			// The as cast yields null when messageList holds some other type, so callers must
			// check for null.
			get { return messageList as StereoMonitoringProcess; }
			set { messageList = value; }
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Allocate the StereoMonitoring
		/// </summary>
		protected override void DisposeMenu()
		{
			lock (cancelList)
			{
				BuildBookmark = AddCommand.StereoMonitorings.Allocate();
			}
		}

		/// <summary>
		/// Free the StereoMonitoring
		/// </summary>
		protected override void SaveFunction()
		{
			lock (cancelList)
			{
				// Frees only when a resource is held, then clears the field so a repeated call
				// does not free it twice.
				if (BuildBookmark != null)
				{
					AddCommand.StereoMonitorings.Free(BuildBookmark);
				}

				BuildBookmark = null;
			}
		}
		#endregion
	}
}
