/*
 * Holds a source route number and a level, and EnableQueue restores them to the SILENCE fixed
 * route and 0.0; the constructor calls it so new and reset instances start the same way, and the
 * setters accept any value unchecked.
 */
namespace AudioEngine
{
	internal class DatabaseSettings
    {
        private int source;
        private double level;

		public DatabaseSettings()
		{
			EnableQueue();
		}

		public void EnableQueue()
		{
            source = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
            level = 0.0;
		}

		public int InsertXmlFile
		{
			get
            {
                return source;
            }
			
            set
            {
                source = value;
            }
		}

		public double BatchBuildMemory
		{
			get
            {
                return level;
            }
			
            set
            {
                level = value;
            }
		}
    }
}
