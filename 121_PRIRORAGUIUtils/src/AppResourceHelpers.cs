using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIUtils
{
	/// <summary>
	/// Helpers for pulling resources out of the running Application; everything here must run on
	/// the UI thread.
	/// </summary>
	public static class AppResourceHelpers
	{
		public delegate TResource AppResourceFinder<in TResourceKey, out TResource>(TResourceKey key);
		
		/// <summary>
		/// A convenient <see cref="Application"/> resource finder generator.
		/// Caller is responsible for calling this ONLY on the main UI thread, rules don't just apply here.
		/// Just like with <see cref="FindResource"/> and such, the returned resource finder must be executed on the main UI thread as well.
		/// </summary>
		/// <param name="fallbackValue">the value to return if the resource can't be found (or will always be returned if this was called outside of a wpf application)</param>
		/// <returns>a method that takes a resource key and returns a resource</returns>
		public static AppResourceFinder<TResourceKey, TResource> GetAppResourceFinder<TResourceKey, TResource>(TResource fallbackValue)
			where TResource : class
		{
			// Application.Current is captured once, so the returned finder keeps using this app
			// instance.
			var app = Application.Current;
			if (app is null)
			{
				// No WPF application (e.g. unit tests or design tools): every lookup yields the
				// fallback.
				return _ => fallbackValue;
			}
			// Here we go!
			return resourceKey => app.TryFindResource(resourceKey) as TResource ?? fallbackValue;
		}


		public static Dictionary<TOutKey, TResource> ToAppResourceLookup<TOutKey, TResource, TResourceKey>(
			this IEnumerable<KeyValuePair<TOutKey, TResourceKey>> resourceKeys,
			AppResourceFinder<TResourceKey, TResource> appResourceFinder)
			where TResource : class
		{
			// ToDictionary throws on duplicate output keys; missing resources still get an entry
			// holding the fallback.
			return resourceKeys.ToDictionary(kvp => kvp.Key, kvp => appResourceFinder(kvp.Value));
		}

		/// <inheritdoc cref="ToAppResourceLookup{TResourceKey,TResource,TResourceKey}(System.Collections.Generic.IEnumerable{System.Collections.Generic.KeyValuePair{TResourceKey,TResourceKey}},PRIRORA.GUIUtils.AppResourceHelpers.AppResourceFinder{TResourceKey,TResource})"/>
		public static Dictionary<TOutKey, TResource> ToAppResourceLookup<TOutKey, TResource, TResourceKey>(
			this IEnumerable<KeyValuePair<TOutKey, TResourceKey>> resourceKeys,
			TResource fallbackValue)
			where TResource : class
		{
			return resourceKeys.ToAppResourceLookup(GetAppResourceFinder<TResourceKey, TResource>(fallbackValue));
		}

		public static void FreezeResources(this IEnumerable<Freezable> freezables)
		{
			// Null entries and freezables that cannot be frozen are skipped instead of throwing.
			foreach (var freezable in freezables.WhereNotNull().Where(f => f.CanFreeze))
			{
				freezable.Freeze();
			}
		}
	}
}
