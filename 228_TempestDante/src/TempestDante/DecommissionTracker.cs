/*
 * Records when each entity was added, using Environment.TickCount, and hands back and drops those
 * older than TimeToLive; one lock on the dictionary guards every read and write.
 */
#region Using

using System;

#endregion
#region File - Tempest/DanteMeteringPlugin/TempestDante/TeltanexLoaderDatabaseEditor.cs

#region Using

#pragma warning disable IDE0005 // Using directive is unnecessary
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning restore IDE0005 // Using directive is unnecessary

#endregion

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Provides a thread safe way to keep track of entities we want to eventually decommission.
	/// </summary>
	/// <typeparam name="TEntity">Entity type to track.</typeparam>
	internal sealed class DecommissionTracker<TEntity>
	{
		#region Properties

		public TimeSpan TimeToLive
		{
			get => TimeSpan.FromMilliseconds (timeToLive);
			// Stored as whole milliseconds, so any fraction of a millisecond is cut off by the int
			// cast.
			set => timeToLive = (int)value.TotalMilliseconds;
		}

		#endregion
		#region Public Methods

		public TEntity[] ExpiredEntities
		{
			get
			{
				var now = Environment.TickCount;

				lock(entities)
				{
					// Int subtraction stays correct across TickCount wraparound; for example, an
					// entity added at 1000 with a TTL of 5000, read at 7000, gives 6000 and
					// expires. With a TTL of 0, only entries from an earlier tick expire.
					var expired = entities
					             .Where (entry => (now - entry.Value) > timeToLive)
					             .Select(entry => entry.Key)
					             .ToArray();

					foreach (var entity in expired)
						entities.Remove(entity);

					return expired;
				}
			}
		}

		public bool Add(TEntity entity)
		{
			lock(entities)
			{
				// Re-adding an entity keeps its first timestamp, so its clock is not reset.
				if (entities.ContainsKey(entity))
					return false;

				entities[entity] = Environment.TickCount;
				return true;
			}
		}

		public bool Remove(TEntity entity)
		{
			lock(entities)
				return entities.Remove(entity);
		}

		#endregion
		#region Constructors

		/// <inheritdoc />
		public DecommissionTracker() {}

		#endregion
		#region Private fields

		private int                                                     timeToLive;
		private readonly Dictionary<TEntity, int>                       entities      = new Dictionary<TEntity, int>();

		#endregion
	}
}

#endregion
