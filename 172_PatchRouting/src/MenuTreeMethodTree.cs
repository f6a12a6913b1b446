namespace PatchRouting
{
	/// <summary>
	/// Input for a route
	/// </summary>
	internal class MenuTreeMethodTree : DirectoryTokenMethodTree
	{
		/// <summary>
		/// Held as text, not parsed, so values from the file are written back unchanged.
		/// </summary>
		private readonly string index;

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuTreeMethodTree" />
		/// class.
		/// </summary>
		/// <param name="id">id string</param>
		/// <param name="index">Index string.</param>
		/// <param name="name">Name string.</param>
		public MenuTreeMethodTree(string id, string index, string name)
			: base(id, name)
		{
			this.index = index;
		}

		/// <summary>
		/// Index
		/// </summary>
		public string Index => index;
	}
}
