/*
 * Reconfigures internal, local MADI and a third card family's I/O whenever the base monitor asks
 * for the configuration to match the current system model. For a known model it refreshes I/O
 * names and sets port-to-host-range associations on two controllers. It then copies that model's
 * availability table into each of the three connection-status targets and configures all sync card
 * I/O. BatchBuildForm walks the regularities from NavigateLine and uses AllocateOutline to map
 * each one to its controller, so a new regularity needs an entry in both. An unknown model leaves
 * everything as it is.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.AudioServer.IO;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	class FormSiteDatabaseEditor : SystemModelMonitor, IServerBootstrapComponent
	{
		/// <summary>
		/// Private importing constructor, so only composition creates this part.
		/// </summary>
		[ImportingConstructor]
		private FormSiteDatabaseEditor()
		{
			TraceConstruction();
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}

		[Import]
		private InternalIODriver InternalIODriver { get; set; }

		/// <summary>
		/// Both controllers are fetched from GetGlobalIOController on every access.
		/// </summary>
		private GlobalMadiBufferCardsController BuildProject { get { return GetGlobalIOController<GlobalMadiBufferCardsController>(); } }
		private GlobalMadiOnBlacklightController AttachControl { get { return GetGlobalIOController<GlobalMadiOnBlacklightController>(); } }

		/// <summary>
		/// The cases differ only in the RefreshIONames flag, the association flags, the
		/// availability table and the sync card flag. The first case alone passes false to
		/// OpenBitmap. The last three cases pass true to RefreshIONames and to the first two
		/// association flags of both controllers. Only the last case passes true as the local MADI
		/// controller's third flag.
		/// </summary>
		protected override void UpdateConfigurationAccordingToModel()
		{
			switch (Singleton<SystemModel>.Instance.CurrentModel)
			{
				// Returns before any change, so nothing is configured until the model is known.
				case Model.Unknown:
					return;

				case Model.L100:
					{
                        InternalIODriver.RefreshIONames(false);

						BuildProject.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
						AttachControl.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);

                        BatchBuildForm(Singleton<SystemCapabilitiesManager>.Instance.L100IOAvailability);
                        OpenBitmap(false);
                    }
					break;

				case Model.L200:
					{
						InternalIODriver.RefreshIONames(false);

						BuildProject.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
						AttachControl.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);

						BatchBuildForm(Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
                        OpenBitmap(true);
                        break;
					}

				case Model.L200R:
					{
						InternalIODriver.RefreshIONames(false);

						BuildProject.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
						AttachControl.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);

						BatchBuildForm(Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
                        OpenBitmap(true);
                        break;
					}

				case Model.L200RPlus:
			        {
				        InternalIODriver.RefreshIONames(false);

				        BuildProject.ConfigureAssociationsBetweenPortsAndHostRanges(false, false, false);
				        AttachControl.ConfigureAssociationsBetweenPortsAndHostRanges(true, false, false);

				        BatchBuildForm(Singleton<SystemCapabilitiesManager>.Instance.L350IOAvailability);
                        OpenBitmap(true);
                        break;
			        }

				case Model.L500:
					{
						InternalIODriver.RefreshIONames(true);

						BuildProject.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
						AttachControl.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);

						BatchBuildForm(Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
                        OpenBitmap(true);
                        break;
					}

				case Model.L500Plus:
					{
						InternalIODriver.RefreshIONames(true);

						BuildProject.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);
						AttachControl.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);

						BatchBuildForm(Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
                        OpenBitmap(true);
                        break;
					}
                case Model.L550:
                    {
                        InternalIODriver.RefreshIONames(true);

                        BuildProject.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, true);
                        AttachControl.ConfigureAssociationsBetweenPortsAndHostRanges(true, true, false);

                        BatchBuildForm(Singleton<SystemCapabilitiesManager>.Instance.L550IOAvailability);
                        OpenBitmap(true);
                        break;
                    }

                // Any model without a case here throws ArgumentOutOfRangeException.
                default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// For each regularity, asks the availability table about every number from AllRegulars and
		/// writes the answer to the matching controller.
		/// </summary>
		private void BatchBuildForm(IoAvailability pluginInfo)
		{
			foreach (var regularity in NavigateLine)
			{
				var ioAvailability = AllocateOutline(regularity);

				foreach (var number in AssignerRegularityHelper.AllRegulars(regularity))
				{
					var availability = pluginInfo.GetAvailability(regularity, number);
					// Numbers are one-based and slots are zero-based, so number 1 sets slot 0 and
					// number 8 sets slot 7.
					ioAvailability.SetConnectionStatus(number - 1, availability); 
				}
			}
		}

		/// <summary>
		/// Passes the flag straight to ConfigureAllSyncCardIO on the shared sync card manager.
		/// </summary>
		private static void OpenBitmap(bool pluginInfo)
		{
		    Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(pluginInfo);
		}

		/// <summary>
		/// Fixed order of the three regularities. AllocateOutline handles exactly these three.
		/// </summary>
		public static IEnumerable<AssignerRegularity> NavigateLine
		{
			get
			{
				yield return AssignerRegularity.Internal;
				yield return AssignerRegularity.LocalMadi;
				yield return AssignerRegularity.BlackLight;
			}
		}

		/// <summary>
		/// Maps a regularity to the controller that receives its connection status. Any value
		/// outside the three cases throws ArgumentException.
		/// </summary>
		public ISetsConnectionStatus<int> AllocateOutline(AssignerRegularity projectmementoType)
		{
			switch (projectmementoType)
			{

				case AssignerRegularity.Internal:
					return InternalIODriver;
				case AssignerRegularity.LocalMadi:
					return BuildProject;
				case AssignerRegularity.BlackLight:
					return AttachControl;

				default:
					throw new ArgumentException(@"Invalid regularity", "regularity");
			}
		}
	}
}
