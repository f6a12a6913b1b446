using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
   /// <summary>
   ///    Used to keep track of <see cref="DirectoryService"/>s.
   /// </summary>
   internal sealed class DirectoryInfo
   {
      private DirectoryService[]       _monitors;
      private readonly object          _monitorsLock = new object();

      /// <summary>
      ///    Initialises a new instance of the <see cref="DirectoryInfo"/> class.
      /// </summary>
      public DirectoryInfo()
      {
      }

      /// <summary>
      ///    Gets an enumerable collection of the <see cref="DirectoryService"/>s tracked by this class.
      /// </summary>
      public IEnumerable< DirectoryService > Monitors
      {
         get
         {
            // Read once into a local. Writers replace the whole array under the lock and never
            // mutate it, so readers need no lock.
            DirectoryService[] monitor = _monitors;
            return monitor ?? Enumerable.Empty< DirectoryService>();
         }
      }

      /// <summary>
      ///    Gets the first <see cref="CommandScope" /> tracked by this class whose name contains
      ///    the specified <paramref name="name" />.
      /// </summary>
      /// <param name="name">
      ///    Name of the requested <see cref="CommandScope" />.
      /// </param>
      /// <returns>
      ///    A <see cref="CommandScope" />, or <see langword="null"/> if none matches.
      /// </returns>
      public DirectoryService GetMonitor( string name )
      {
         // Contains makes this a substring match, so the first registered scope whose name
         // includes the text wins.
         return Monitors.OfType< CommandScope >().FirstOrDefault( scope => scope.ChangeFile.Contains( name ) );
      }

      /// <summary>
      ///    Attempts to add a <see cref="CommandScope"/> to the tracked collection. Only succeeds if
      ///    no equal monitor is already tracked.
      /// </summary>
      /// <param name="name">
      ///    Name of the <see cref="CommandScope"/> to try to register.
      /// </param>
      /// <returns>
      ///    <see langword="true"/> if registered, else <see langword="false"/>.
      /// </returns>
      public bool TryRegister( string name )
      {
         // Created outside the lock to keep the locked section short; it is discarded if a
         // duplicate is found.
         var scope = new CommandScope( name );

         lock( _monitorsLock )
         {
            if( _monitors == null )
            {
               _monitors = new DirectoryService[] { scope };
               return true;
            }

            // Duplicate detection depends on CommandScope's Equals; without an override this
            // compares references and never matches a new instance.
            if( _monitors.Any( m => m.Equals( scope ) ) )
               return false;

            // Copy-on-write: a new array is published so that concurrent enumerations of Monitors
            // keep their old snapshot.
            List< DirectoryService > monitors = _monitors.ToList();
            monitors.Add( scope );
            _monitors = monitors.ToArray();
         }
         return true;
      }

      /// <summary>
      ///    Removes every <see cref="CommandScope"/> whose name contains the specified
      ///    <paramref name="name"/> from the tracked collection.
      /// </summary>
      /// <param name="name">
      ///    Name of the <see cref="CommandScope"/>s to remove.
      /// </param>
      /// <returns>
      ///    <see langword="false"/> if no monitors are tracked, else <see langword="true"/>.
      /// </returns>
      public bool TryUnregister( string name )
      {
         lock( _monitorsLock )
         {
            if( _monitors == null )
               return false;
            // Also a substring match, so one call can remove several scopes. It returns false
            // when nothing matched.
            CommandScope[] scopes = _monitors.OfType< CommandScope >().Where( m => m.ChangeFile.Contains( name ) ).ToArray();
            if( scopes.Length == 0 )
               return false;
            DirectoryService[] monitors = _monitors.Except( scopes ).ToArray();
            // An empty set is stored as null, which Monitors maps to an empty sequence and
            // TryRegister treats as the first registration.
            _monitors = monitors.Length > 0 ? monitors : null;
         }

         return true;
      }

      /// <summary>
      ///    Clears all registered <see cref="DirectoryService"/>s from this tracker.
      /// </summary>
      public void Clear()
      {
         lock( _monitorsLock )
            _monitors = null;
      }
   }
}
