/*
 * Holds eight float settings whose defaults AddAspect sets: IncreasePlugin 1.01, ClearView and
 * ClearStore 0.5, and the rest 0. The constructor runs AddAspect, and calling it again restores
 * those defaults.
 */
namespace AudioEngine
{
	internal class NodeStream
	{
		public NodeStream()
		{
			AddAspect();
		}
		public float ClosePartition		{ get; set; }
		public float IncreasePlugin		{ get; set; }
		public float ClearView			{ get; set; }
		public float ClearStore			{ get; set; }
		public float CloneView			{ get; set; }
		public float AllocateImage		{ get; set; }
		public float SelectQueue		{ get; set; }
		public float DeleteNetwork		{ get; set; }

		public void AddAspect()
		{
			ClosePartition		= 0.0f;
			IncreasePlugin		= 1.01f;
			ClearView			= 0.5f;
			ClearStore			= 0.5f;
			CloneView			= 0.0f;
			AllocateImage		= 0.0f;
			SelectQueue			= 0.0f;
			DeleteNetwork		= 0.0f;
		}
	}
}
