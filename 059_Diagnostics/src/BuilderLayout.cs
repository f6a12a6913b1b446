/*
 * Abstract base that owns one collection of type TCollection, created once in the constructor and
 * held in a readonly field, so it is never replaced. Reset empties that collection in place, and
 * each subclass defines Free.
 */
namespace PRIRORA.Diagnostics
{
#region Using Directives

using System.Collections.Generic;
using System.Collections;

#endregion

internal abstract class BuilderLayout<TCollection,TItem> : Utils.StubOptionsServerLayout
	where TCollection : ICollection<TItem>, new()
{
	#region Instance Fields

	protected readonly TCollection lastUri;

	#endregion Instance Fields

	#region Constructors

	protected BuilderLayout()
	{
		this.lastUri = new TCollection();
	}

	#endregion Constructors

	#region Methods

	#region Instance Methods

	public abstract void Free();

	public void Reset()
	{
		TCollection cacheStorDictionary = lastUri;
		cacheStorDictionary.Clear();
	}

	#endregion Instance Methods

	#endregion Methods
}
}
