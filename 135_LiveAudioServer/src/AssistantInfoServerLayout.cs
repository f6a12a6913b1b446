/*
 * Pushes connection status from a mode-specific source onto three I/O targets when the symbol is
 * attached. AttachSymbol reads the software mode from a singleton and, for three of the modes,
 * refreshes internal I/O names and the MADI and Blacklight port-to-host-range associations before
 * calling ApplyConnectionStatus with that mode's DomainScope. ApplyConnectionStatus walks each
 * regularity in RegisterMemory, maps it to a target through ExtractToolbar, and copies every
 * position's status across. The internal driver comes from MEF injection, while both controllers
 * are looked up through ClearConfig on every access.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using AudioServer;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace LiveAudioServer
{
	[Export(typeof(FileListServerLayout))]
	internal class AssistantInfoServerLayout : ToolboxDictionary, FileListServerLayout
	{
		#region "Cache"

		private PRIRORA.LocalIO.InternalIODriver internalIODriver;

		#endregion

		public AssistantInfoServerLayout()
		{
		}

		/// <summary>
		/// Yields LocalIO, LocalMadi and Blacklight in that order, so status is applied to the
		/// internal driver first; ExtractToolbar must accept every value listed here.
		/// </summary>
		public static IEnumerable<AssignerRegularity> RegisterMemory
		{
			get
			{
				yield return AssignerRegularity.LocalIO;
				yield return AssignerRegularity.LocalMadi;
				yield return AssignerRegularity.Blacklight;
			}
		}

		/// <summary>
		/// Set by MEF property injection, so it stays null until composition fills it.
		/// </summary>
		[Import]
		private PRIRORA.LocalIO.InternalIODriver InternalIODriver
		{
			get
			{
				return internalIODriver;
			}
			set
			{
				internalIODriver = value;
			}
		}

		private GlobalMadiBufferCardsController MadiController
		{
			get
			{
				return ClearConfig<GlobalMadiBufferCardsController>();
			}
		}

		private PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController BlacklightController
		{
			get
			{
				return ClearConfig<PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController>();
			}
		}

		protected override void AttachSymbol()
		{
			Model softwareMode = PRIRORA.UtilsLib.Singleton< AspectResolver >.Instance.BatchBuildView;

			switch(softwareMode)
			{
			// Model.None leaves names, associations and connection status untouched.
			case Model.None:
				return;
			case Model.ObjectInspector:
				{
					// ObjectInspector passes false to all three refresh calls, whereas Normal and
					// Analysis pass true; the three modes also differ in which ContextTree scope
					// supplies the status.
					InternalIODriver.RefreshIONames(false);

					MadiController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
					BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(false);

					ApplyConnectionStatus(PRIRORA.UtilsLib.Singleton< ContextTree >.Instance.BatchBuildBuilder);
					return;
				}
			case Model.Normal:
				{
					InternalIODriver.RefreshIONames(true);

					MadiController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
					BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true);

					ApplyConnectionStatus(PRIRORA.UtilsLib.Singleton< ContextTree >.Instance.ClearQueue);
					return;
				}
			case Model.Analysis:
				{
					InternalIODriver.RefreshIONames(true);

					MadiController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
					BlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true);

					ApplyConnectionStatus(PRIRORA.UtilsLib.Singleton< ContextTree >.Instance.ShowOptions);
					return;
				}
			default:
				// Any Model value without a case here throws rather than being skipped.
				throw new ArgumentOutOfRangeException();
			}
		}

		private void ApplyConnectionStatus(DomainScope domainScope)
		{
			var symbols = RegisterMemory;

			foreach(var key in symbols)
			{
				var target = ExtractToolbar(key);

				foreach(var currentPosition in  AssignerRegularityHelper.AllRegulars(key))
				{
					var value = domainScope.SearchPartition(key, currentPosition);

					// The target is indexed one below the position used for the lookup, so
					// position 1 is written to index 0.
					target.SetConnectionStatus(currentPosition - 1, value);
				}
			}
		}

		public ISetsConnectionStatus<int> ExtractToolbar(AssignerRegularity regularity)
		{
			switch(regularity)
			{
			case AssignerRegularity.LocalIO:
				return InternalIODriver;
			case AssignerRegularity.LocalMadi:
				return MadiController;
			case AssignerRegularity.Blacklight:
				return BlacklightController;
			default:
				// Only the three regularities in RegisterMemory map to a target.
				throw new ArgumentException("Invalid regularity", "regularity");
			}
		}
	}
}
