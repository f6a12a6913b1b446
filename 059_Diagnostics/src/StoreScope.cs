/*
 * Keeps a list of PathService entries built from titles. The list is held as an array that is
 * replaced rather than changed in place. Writers are serialized by a lock, while readers take
 * whatever array is current without locking. Adding skips a title whose new entry equals an
 * existing one, and removing drops every entry whose CheckMenu contains the title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
	internal sealed class StoreScope
	{
		private ProjectConverter[] _threadLevels;
		private readonly object _lock = new object();

		public IEnumerable<ProjectConverter> ThreadLevels
		{
			get
			{ 
				var result = this._threadLevels;
				return result ?? Enumerable.Empty<ProjectConverter>();
			}
		}

		public ProjectConverter FindThreadLevel(String title)
		{
			return this.ThreadLevels.OfType<PathService>().FirstOrDefault( tp => tp.CheckMenu.Contains( title ) );
		}

		public bool AddThreadLevel(String title)
		{
			var threadTest = new PathService(title);

			lock (this._lock)
			{
				if (this._threadLevels == null)
				{
					this._threadLevels = new ProjectConverter[] {threadTest};
					return true;
				}

				// Equality is decided by the entries' own Equals, checked against a fresh
				// PathService for the title.
				if (this._threadLevels.Any(tl => tl.Equals(threadTest)))
					return false;

			    var list = this._threadLevels.ToList();
			    list.Add( threadTest );
				this._threadLevels = list.ToArray();
			}
			return true;
		}

		public bool RemoveThreadLevel( String title )
		{
			lock (this._lock)
			{
				if( this._threadLevels == null )
					return false;

				var cacheByTitle = this._threadLevels.OfType<PathService>().Where( tp => tp.CheckMenu.Contains( title ) ).ToArray();
				var result = this._threadLevels.Except(cacheByTitle).ToArray();
				// An emptied list is stored as null, which ThreadLevels reports as an empty
				// sequence.
				this._threadLevels = result.Length > 0 ? result : null;
			}
			return true;
		}

		public void Clear()
		{
			lock (this._lock)
			{
				this._threadLevels = null;
			}
		}
	}
}
