/*
 * Tells the network configuration which adapters to use for Dante. When the process is on a
 * console, or pretends to be and has embedded network hardware, a readiness detector supplies the
 * primary and secondary adapter names. Its AdaptersBecameReady event is relayed as
 * SpecificationBecameReady. Otherwise no adapter is used, and the specification is reported as
 * ready at once with a null value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.AudioServer.IO;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesNicsSpecification))]
	sealed class ConnectionAttributeConditionInfo : IProvidesNicsSpecification
	{
		readonly ConsoleDanteNicsReadinessDetector readinessDetector;

		[ImportingConstructor]
		ConnectionAttributeConditionInfo()
		{
			if (UsesConsoleNics)
			{
				readinessDetector = new ConsoleDanteNicsReadinessDetector();
				readinessDetector.AdaptersBecameReady += OnAdaptersBecameReady;
			}
		}

		static bool UsesConsoleNics
		{
			// && binds tighter than ||, so pretending to be on a console counts only when embedded
			// network hardware is present.
			get { return ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole && ProcessUtil.HasEmbeddedNetworkHardware; }
		}

		static bool UsesNoAdapter
		{
			get { return !UsesConsoleNics; }
		}

		public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder
		{
			get
			{
				if (UsesNoAdapter)
					yield return ConfigurationMode.kUseNonexistentAdapter;
				else if (UsesConsoleNics)
				{
					// In development mode, specific adapters are tried ahead of automatic ones.
					if (ProcessUtil.IsInDevelopmentMode)
						yield return ConfigurationMode.kSpecificAdapters;
					yield return ConfigurationMode.kAutomaticAdapters;
				}
			}
		}

		NicsSpecification IProvidesNicsSpecification.GetSpecification(out bool isReady)
		{
			if (UsesNoAdapter)
			{
				isReady = true;
				return null;
			}
			string primaryName, secondaryName;
			// readinessDetector exists only when UsesConsoleNics holds, which is the case the
			// UsesNoAdapter check above lets through.
			if (!this.readinessDetector.GetNetworkAdapterNames(out primaryName, out secondaryName))
			{
				isReady = false;
				return null;
			}
			isReady = true;
			return new NicsSpecification
				{
					PrimaryInterfaceName = primaryName,
					SecondaryInterfaceName = secondaryName,
				};
		}

		public event EventHandler SpecificationBecameReady;

		void RaiseSpecificationBecameReady()
		{
			EventHandler handler = SpecificationBecameReady;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		void OnAdaptersBecameReady(object sender, EventArgs e)
		{
			RaiseSpecificationBecameReady();
		}
	}
}
