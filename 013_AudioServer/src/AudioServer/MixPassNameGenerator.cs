using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer;

namespace AudioServer
{
	internal class MixPassNameGenerator
	{
		private string baseName;
		private string lastName;
		private int? lastSuffix;

		/// <summary>
		/// Initializes a new instance of the <see cref="MixPassNameGenerator"/> class.
		/// </summary>
		public MixPassNameGenerator()
		{
			baseName = null;
			lastName = null;
			lastSuffix = null;
		}

		/// <summary>
		/// Gets the name that denotes an empty mix pass.
		/// </summary>
		public static string EmptyMixPassName
		{
			get { return "Empty Mix Pass"; }
		}

		/// <summary>
		/// Create a unique name for a MixPass by add the date and time to a prefix.
		/// </summary>
		/// <returns>The resulting name.</returns>
		public static string CreateNewMixName()
		{
			// DateTime.Now is formatted with the current culture, so two calls within the same
			// second give the same name.
			return String.Format("New Mix ({0})", DateTime.Now);
		}

		/// <summary>
		/// Create a unique name for a MixPass with enabled countdown control by add the date and time to a prefix.
		/// </summary>
		/// <returns>The resulting name.</returns>
		public static string CreateAutoEnableMixName()
		{
			return String.Format("Auto Enable MixPass ({0})", DateTime.Now);
		}

        /// <summary>
		/// Create a unique name based on the given name. If the given name is the last name produced, its base name is reused, appended by a '.' character and an increasing number.
        /// </summary>
		/// <param name="name">The original name.</param>
        /// <returns>A unique name.</returns>
		public string MakeUniqueName(string name)
		{
			string newBaseName;
			int? newSuffix;

			// The empty-pass name maps to "Mix Pass" with no suffix, and lastSuffix is cleared so
			// that the next call does not continue any earlier numbering.
			if (name == EmptyMixPassName)
			{
				newBaseName = "Mix Pass";
				newSuffix = null;
			}
			else if (this.lastSuffix != null && name == this.lastName)
			{
				newBaseName = this.baseName;
                int? previousSuffix = this.lastSuffix;
				newSuffix = previousSuffix == null ? default(int?) : previousSuffix.GetValueOrDefault() + 1;
			}
			else
			{
				// Any other name starts a new run at suffix 1, even if the name already ends in a
				// number.
				newBaseName = name;
				newSuffix = 1;
			}

			string result = newSuffix == null ? newBaseName : String.Format("{0}.{1}", newBaseName, newSuffix.Value);

			this.lastSuffix = newSuffix;
			this.baseName = newBaseName;
			this.lastName = result;
			return result;
		}
	}
}
