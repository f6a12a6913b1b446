/*
 * Keeps an ordered list of filter delegates and calls a ConfigSerializer provider with either
 * their combined chain or null, returning the array the provider produces. Dispose clears the
 * filters and drops the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.ComponentProvider;

namespace PRIRORA.Diagnostics
{
public class ToolbarToken<T>
	: IDisposable
{
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="ToolbarToken{T}"/> class.
	/// </summary>
	public ToolbarToken(ConfigSerializer<T> context)
	{
		provider = context;
	}

	#endregion Constructors

	#region Instance Fields

	private readonly List<BookmarkManager> filters = new List<BookmarkManager>();

	private ConfigSerializer<T> provider;

	#endregion Instance Fields

	#region Delegates

	public delegate IEnumerable<T> BookmarkManager(IEnumerable<T> input);

	#endregion Delegates

	#region Properties

	/// <summary>Gets the count.</summary>
	public uint PrintStub
	{
		// This is the number of filters added so far.
		get { return (uint) filters.Count; }
	}

	#endregion Properties

	#region Methods

	#region Instance Methods

	public void DisconnectAspect(BookmarkManager func)
	{
		filters.Add(func);
	}

	public T[] QuoteReference()
	{
		// With no filters the provider receives null rather than a pass-through filter; otherwise
		// ApplyFilters is cast to WindowResolver<T> and passed in.
		return filters.Count > 0 ? provider((WindowResolver<T>)ApplyFilters): provider(null);
	}

#region IDisposable Members

	public void Dispose()
	{
		DeployIcon(true);
	}

#endregion

	protected virtual void DeployIcon(bool disposing)
	{
		if (disposing)
		{
			this.filters.Clear();
			this.provider = null;
		}
	}

	#endregion Instance Methods

	#region Methods

	private IEnumerable<T> ApplyFilters(IEnumerable<T> factories)
	{
		List<BookmarkManager> functions = filters;

		IEnumerable<T> initial = factories;

		// Aggregate feeds each filter the previous one's output in the order they were added, so
		// with filters f then g the result is g(f(input)).
		return functions.Aggregate(initial, (current,func) => func(current));
	}

	#endregion Methods

	#endregion Methods
}
}
