/*
 * Supplies the network-interface specification and the ordered configuration modes, depending on
 * whether the process counts as running on a console. On a console, the constructor creates a
 * readiness detector. GetSpecification reports not-ready with a null result until the detector
 * yields the primary and secondary adapter names. When the detector signals that the adapters are
 * ready, SpecificationBecameReady is raised so callers can ask again. Off a console, the
 * specification is null and is reported as ready.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesNicsSpecification))]
	internal sealed class ConsoleNicsSpecificationProvider : IProvidesNicsSpecification
	{
		/// <summary>
		/// This is null off a console, and GetSpecification reaches it only after the off-console
		/// check has failed.
		/// </summary>
		private readonly ConsoleDanteNicsReadinessDetector readinessDetector;

		[ImportingConstructor]
		private ConsoleNicsSpecificationProvider()
		{
			if (IsOnConsole)
			{
				readinessDetector = new ConsoleDanteNicsReadinessDetector();
				readinessDetector.AdaptersBecameReady += OnAdaptersBecameReady;
			}
		}

		/// <summary>
		/// Pretending to be on a console counts only when embedded network hardware is also
		/// present.
		/// </summary>
		private static bool IsOnConsole => ProcessUtil.IsOnAConsole || (ProcessUtil.PretendOnAConsole && ProcessUtil.HasEmbeddedNetworkHardware);

		private static bool IsOffConsole => !IsOnConsole;

		public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder
		{
			get
			{
				if (IsOffConsole)
				{
					yield return ConfigurationMode.IgnoreConnectedDanteModels;
				}
				else if (IsOnConsole)
				{
					// In development mode on a console, loopback mode is offered first, ahead of
					// connected-only mode.
					if (ProcessUtil.IsInDevelopmentMode)
					{
						yield return ConfigurationMode.ConnectedAndLoopbackDanteModels;
					}
					yield return ConfigurationMode.ConnectedDanteModels;
				}
			}
		}

		NicsSpecification IProvidesNicsSpecification.GetSpecification(out bool isReady)
		{
			if (IsOffConsole)
			{
				isReady = true;
				return null;
			}
			if (!readinessDetector.GetNetworkAdapterNames(out var primaryName, out var secondaryName))
			{
				isReady = false;
				return null;
			}
			isReady = true;
			return new NicsSpecification
			{
				PrimaryInterfaceName = primaryName,
				SecondaryInterfaceName = secondaryName
			};
		}

		public event System.EventHandler SpecificationBecameReady;

		private void RaiseSpecificationBecameReady()
		{
			SpecificationBecameReady?.Invoke(this, System.EventArgs.Empty);
		}

		private void OnAdaptersBecameReady(object sender, System.EventArgs e)
		{
			RaiseSpecificationBecameReady();
		}
	}
}
