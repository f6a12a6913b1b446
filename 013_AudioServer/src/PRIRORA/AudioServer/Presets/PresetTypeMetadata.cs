using System.Runtime.Serialization;

namespace PRIRORA.AudioServer.Presets
{
	/// <summary>
	/// The metadata of one preset type (path, effects slot or effects rack preset), saved beside the
	/// preset's data; each type shows its own fields.
	/// </summary>
	[DataContract]
	internal abstract class PresetTypeMetadata
	{
		public abstract void Show(string preamble);
	}
}
