/*
 * Eight float values exposed through plain get/set properties that store whatever they are given,
 * including negative or NaN values. SaveTreeNode sets the defaults: ExtractBuilder 1.01,
 * CloneQueue and DisconnectToolbox 0.5, and the other five zero. The constructor calls it, and
 * calling it again later restores those same defaults.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
	internal class DomainScope
    {
        /// <summary>
        /// Each field is read only by its property and written only by that property's setter and
        /// by SaveTreeNode.
        /// </summary>
        private float testEmulator;
        private float extractBuilder;
        private float cloneQueue;
        private float disconnectToolbox;
        private float uncheckConnection;
        private float processDrive;
        private float publishEditor;
        private float generateStore;

		public DomainScope()
		{
			SaveTreeNode();
		}

		public float TestEmulator
		{
			get
            {
                return testEmulator;
            }
			
            set
            {
                testEmulator = value;
            }
        }

		public float ExtractBuilder
		{
			get
            {
                return extractBuilder;
            }
			
            set
            {
                extractBuilder = value;
            }
        }

		public float CloneQueue
		{
			get
            {
                return cloneQueue;
            }
			
            set
            {
                cloneQueue = value;
            }
        }

		public float DisconnectToolbox
		{
			get
            {
                return disconnectToolbox;
            }
			
            set
            {
                disconnectToolbox = value;
            }
        }

		public float UncheckConnection
		{
			get
            {
                return uncheckConnection;
            }
			
            set
            {
                uncheckConnection = value;
            }
        }

		public float ProcessDrive
		{
			get
            {
                return processDrive;
            }
			
            set
            {
                processDrive = value;
            }
        }

		public float PublishEditor
		{
			get
            {
                return publishEditor;
            }
			
            set
            {
                publishEditor = value;
            }
        }

		public float GenerateStore
		{
			get
            {
                return generateStore;
            }
			
            set
            {
                generateStore = value;
            }
        }

		/// <summary>
		/// Writes the backing fields directly, so any logic later added to the property setters
		/// will not run on a reset.
		/// </summary>
		public void SaveTreeNode()
		{
			testEmulator = 0;
			extractBuilder = 1.01f;
            cloneQueue = 0.5f;
            disconnectToolbox = 0.5f;
            uncheckConnection = 0;
            processDrive = 0;
            publishEditor = 0;
            generateStore = 0;
		}
	}
}
