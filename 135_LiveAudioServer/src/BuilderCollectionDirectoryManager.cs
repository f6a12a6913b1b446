/*
 * Supplies the Dante network adapter specification and the configuration modes to try, depending
 * on whether the process counts as running on a console. On a console, a readiness detector is
 * created at construction time, and its AdaptersBecameReady event is re-raised as
 * SpecificationBecameReady. GetSpecification reports not ready until the detector yields both
 * adapter names. Off a console, it reports ready with a null specification.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.IO;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.TempestUtils;

namespace LiveAudioServer
{
    internal sealed class BuilderCollectionDirectoryManager : IProvidesNicsSpecification
    {
        private readonly ConsoleDanteNicsReadinessDetector readinessDetector;

		public BuilderCollectionDirectoryManager()
		{
		    // The detector exists only on a console; the console branch of GetSpecification relies
		    // on it being set here.
		    if (RunsOnConsole)
		    {
		        readinessDetector = new ConsoleDanteNicsReadinessDetector();
		        readinessDetector.AdaptersBecameReady += OnAdaptersBecameReady;
		    }
		}

		private static bool RunsOnConsole
		{
		    get
		    {
                // True on a real console, or when a console is being pretended and embedded
                // network hardware is present.
                return PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole || (PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole && PRIRORA.TempestUtils.ProcessUtil.HasEmbeddedNetworkHardware); 
		    }
		}

		private static bool RunsOffConsole
		{
			get { return !RunsOnConsole; }
		}

	    public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder
	    {
	        get
	        {
	            // Off a console the sequence is empty unless development mode is on, in which case
	            // it is Dhcp followed by Automatic.
	            if (RunsOffConsole)
	            {
	                if (PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode)
	                {
	                    yield return ConfigurationMode.Dhcp;
	                    yield return ConfigurationMode.Automatic;
	                }
	            }
	            else if (RunsOnConsole)
	            {
	                // On a console the custom readiness mode always comes first; development mode
	                // adds Dhcp as a fallback.
	                yield return ConfigurationMode.CustomReadinessProgramDefined;

	                if (PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode)
	                {
	                    yield return ConfigurationMode.Dhcp;
	                }
	            }
	        }
	    }

		/// <summary>
		/// isReady false means the caller should wait for SpecificationBecameReady and ask again; a
		/// null result with isReady true means no specific adapters are required.
		/// </summary>
		NicsSpecification IProvidesNicsSpecification.GetSpecification(out bool isReady)
		{
			if (RunsOffConsole)
			{
				isReady = true;
				return null;
			}

			string primaryName, secondaryName;
			// The adapter names are not available yet, so nothing is specified.
			if (!this.readinessDetector.GetNetworkAdapterNames(out primaryName, out secondaryName))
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

		public event EventHandler SpecificationBecameReady;

	    private void OnSpecificationBecameReady()
	    {
	        // Does nothing when there are no subscribers.
	        SpecificationBecameReady?.Invoke(this, EventArgs.Empty);
	    }

		private void OnAdaptersBecameReady(object sender, EventArgs e)
		{
			OnSpecificationBecameReady();
		}
	}
}
