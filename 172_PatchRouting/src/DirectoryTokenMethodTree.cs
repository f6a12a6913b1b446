using System.Text;

namespace PatchRouting
{
	/// <summary>
	/// Location for a route
	/// </summary>
	internal abstract class DirectoryTokenMethodTree
	{
		/// <summary>Id</summary>
		private readonly string id;

		/// <summary>Name</summary>
		private readonly string name;

		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryTokenMethodTree"/> class.
		/// </summary>
		/// <param name="id">Device id.</param>
		/// <param name="name">Mnemonic.</param>
		protected DirectoryTokenMethodTree(string id, string name)
		{
			// Id and name are stored as given, including null or empty.
			this.id = id;
			this.name = name;
		}

		/// <summary>
		/// Id
		/// </summary>
		public string Id => id;

		/// <summary>
		/// Name
		/// </summary>
		public string Name => name;

		/// <summary>
		/// Object to string conversion
		/// </summary>
		/// <returns>String formatted like: {id},{name}</returns>
		public override string ToString()
		{
			// A null id or name appends nothing, so the result can be just ",".
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(Id);
			stringBuilder.Append(",");
			stringBuilder.Append(Name);
			return stringBuilder.ToString();
		}
	}
}
