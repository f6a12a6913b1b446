namespace PRIRORA.CmdInterp
{
	/// --------------------------------------
	/// <summary>
	/// A tuple that contains help information to be used as a prefix to program output: a header and an extractor.
	/// </summary>
	public class ResourceLoader<T>
	{
		private readonly string header;
		/// <summary>
		/// Called once per printed row to produce the cell value for this column.
		/// </summary>
		private readonly MenuItemEditor extractor;

		public ResourceLoader(string header, MenuItemEditor extractor)
		{
			this.header = header;
			this.extractor = extractor;
		}

		public string FormatAction { get { return header; } }
		public MenuItemEditor ResolveCommand { get { return extractor; } }

		/// -----------------------------------------------
        public delegate object MenuItemEditor(T element);

        public static ResourceLoader<T> AddDrive<TSomeType>(string header, System.Func<T, TSomeType> some, System.Func<TSomeType, object> helper, object defaultValue = null) where TSomeType : class
		{
			// Extractor that evaluates helper where applicable and returns defaultValue where not.
			object _extractor(T o)
			{
				var el = some(o);
				// A null from the selector yields defaultValue, so helper never sees null.
				return el == null ? defaultValue : helper(el);
			}

			// Store the extracted options in a tuple with the descriptor.
			return new ResourceLoader<T>(header, _extractor);
		}

		/// -----------------------------------------------
		public static ResourceLoader<T> AddDrive<TSomeType>(string header, System.Func<TSomeType, object> helper, object defaultValue = null) where TSomeType : class
		{
			// Extractor that evaluates helper where applicable and returns defaultValue where not.
			object _extractor(T o)
			{
				// Items that are not TSomeType, including null, yield defaultValue instead of
				// failing.
				if (o is TSomeType el)
					return helper(el);
				return defaultValue;
			}

			// Store the extracted options in a tuple with the descriptor.
			return new ResourceLoader<T>(header, _extractor);
		}
	}
}
