using System.Text;

namespace PatchRouting
{
	/// <summary>
	/// Return for a route
	/// </summary>
	internal class MemoryOptionsMethodTree : DirectoryTokenMethodTree
	{
		/// <summary>
		/// Device type text, stored as read so it is written back unchanged.
		/// </summary>
		private readonly string type;

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryOptionsMethodTree"/>
		/// class.
		/// </summary>
		/// <param name="id">Return id string.</param>
		/// <param name="name">Name string.</param>
		/// <param name="type">Device type string.</param>
		public MemoryOptionsMethodTree(string id, string name, string type)
			: base(id, name)
		{
			this.type = type;
		}

		/// <summary>
		/// Type
		/// </summary>
		public string Type => type;

		/// <summary>
		/// Object to string conversion
		/// </summary>
		/// <returns>String formatted like: {id},{name},{type}</returns>
		public override string ToString()
		{
			// Builds on the base "{id},{name}" form, so the result has three parts.
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(base.ToString());
			stringBuilder.Append(",");
			stringBuilder.Append(Type);
			return stringBuilder.ToString();
		}
	}
}
