using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

namespace AudioEngine
{
	/// <summary>
	/// Holds the sound card version list and firmware update functions
	/// </summary>
	internal class StoreCollection
	{

        private readonly AssemblyOptions VersionListFunc;
	    private readonly ViewSite UpdateFunc;

		//-------------------------------------------------------------------
		/// <summary>
		/// Constructor - create the version list and update functions
		/// </summary>
		public StoreCollection(string profilePath, string nodePath)
		{
			VersionListFunc = new AssemblyOptions(profilePath, nodePath);
            UpdateFunc = new ViewSite(profilePath, nodePath);
		}
        
        //-------------------------------------------------------------------
        /// <summary>
        /// Checks and initialises variations
        /// </summary>
        /// <param name="variant">the hardware model of the card</param>
	    public void CheckComponent(DspSoundCardHardwareVariant variant)
		{
			// Both helpers are always updated together, so the version list and the update
			// function refer to the same card variant.
			VersionListFunc.DeleteContext(variant);
            UpdateFunc.DeleteContext(variant);		    
		}

        //-------------------------------------------------------------------
        public void CleanAspect()
        {
            VersionListFunc.UnregisterAspect();
            UpdateFunc.UnregisterAspect();
        }

	}
}
