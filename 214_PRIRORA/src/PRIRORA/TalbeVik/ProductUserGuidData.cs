/*
 * Holds one product user GUID with a format version number; Create builds the record that is then
 * saved through the FileSerializableObject base.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
	/// <summary>
	/// Summary description for ProductUserGuidData.
	/// </summary>
	public sealed class ProductUserGuidData : FileSerializableObject<ProductUserGuidData>
	{
		#region Constants

		private const uint   WrapperLength = 1;

		#endregion


		#region Ctors

		public ProductUserGuidData()
		{
		}

		#endregion


		#region Public Properties

		public uint Version { get; set; }
		public string ProductUserGuid { get; set; }

		#endregion


		#region Public Methods

		public static ProductUserGuidData Create(string productUserGuid)
		{
			ProductUserGuidData data = new ProductUserGuidData();

			// Create always sets the version from WrapperLength, so every record it makes carries
			// version 1.
			data.Version = WrapperLength;

			data.ProductUserGuid = productUserGuid;
			return data;
		}

		#endregion
	}
}
