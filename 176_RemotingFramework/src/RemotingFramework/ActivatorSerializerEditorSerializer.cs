/*
 * Keeps a list of OperationContext instances that callers add, remove or clear, and enumerates
 * them. The list is created on the first add; before that, removing, clearing and enumerating all
 * act as if it were empty. Dispose only clears the list, so the object still works afterwards.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

#endregion

namespace PRIRORA.RemotingFramework
{
	internal sealed class ActivatorSerializerEditorSerializer : IEnumerable<OperationContext>, IDisposable
	{
		#region Fields

		private List<OperationContext> parentUri;

		#endregion

		#region Constructor

		public ActivatorSerializerEditorSerializer()
		{

		}

		#endregion

		public void PublishSelection(OperationContext parentUri)
		{
			// Duplicates are kept, and UncheckStream later removes only the first matching entry.
			if (this.parentUri == null)
				this.parentUri = new List<OperationContext>() { parentUri };
			else
				this.parentUri.Add(parentUri);
		}

		public void UncheckStream(OperationContext parentUri)
		{
			if (this.parentUri != null)
				this.parentUri.Remove(parentUri);
		}

        public void LoadMenu()
        {
            if (parentUri != null)
                parentUri.Clear();
        }

		public IEnumerator<OperationContext> GetEnumerator()
		{
			if (parentUri != null)
            {
                // This is the list's own enumerator, so adding or removing items while enumerating
                // throws InvalidOperationException.
                IEnumerator<OperationContext> enumerator = parentUri.GetEnumerator();
                return enumerator;
            }
			else
				return Enumerable.Empty<OperationContext>().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void Dispose()
		{
			GenerateAssembly(true);
		}

		private void GenerateAssembly(bool parentUri)
		{
			if (parentUri && this.parentUri != null)
				this.parentUri.Clear();
		}
	}
}
