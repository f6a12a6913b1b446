/*
 * Holds the two PartitionScope objects for one port index, Upper first and Lower second, and
 * passes each call to both. ShowNetwork hands a device status to EditTextFile, and AttachWindow
 * calls BuildMethod.
 */
using PRIRORA.Blacklight;

namespace AudioEngine
{
	internal class PaneContext
	{
		private int captionId;
		internal PartitionScope[] systemId;

		public PaneContext(int captionId)
		{
			BlacklightPortIndex = captionId;

			systemId = new[]
			{
				new PartitionScope(BlacklightPortIndex, ControlAttribute.Upper),
				new PartitionScope(BlacklightPortIndex, ControlAttribute.Lower)
			};
		}

		public int BlacklightPortIndex
		{
			get { return captionId; }
			private set { captionId = value; }
		}

		public void ShowNetwork(BlacklightDeviceStatus parentId)
		{
			foreach (var distributionTypeIndex in systemId)
			{
				distributionTypeIndex.EditTextFile(parentId);
			}
		}

		internal void AttachWindow()
		{
			foreach (var distributionTypeIndex in systemId)
			{
				distributionTypeIndex.BuildMethod();
			}
		}

		internal enum ControlAttribute
		{
			/// <summary>
			/// Cast to int, these serve as each card's update-function index, so Upper is 1 and
			/// Lower is 2.
			/// </summary>
			Upper = 1,
			Lower = 2
		}
	}
}
