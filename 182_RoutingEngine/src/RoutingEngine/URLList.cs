/*
 * Saves routes to an XML file and loads them back with DataContractSerializer typed as
 * List<Route>, and pairs an item with an address so the routes under that address can be
 * announced. TreeNodeCollectionRegistryTree reads routes from the engine when saving and hands
 * loaded routes to the engine for registration. ProjectSiteRegistryTree is an equatable
 * item/address pair. ProjectSettingsRegistryTree wraps one pair, looks up the routes for its
 * address and raises an event carrying the item and those routes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    sealed class TreeNodeCollectionRegistryTree : IDisposable
    {
        private TeltanexFactoryRegistryTree engine;

        public TreeNodeCollectionRegistryTree(TeltanexFactoryRegistryTree engine)
        {
            this.engine = engine;
        }

        public bool TestStream(string path)
        {
            // File.Create truncates an existing file; I/O and serialization errors propagate, so
            // true is returned only after a complete write.
            using (var fileStream = File.Create(path))
            {
                //saving the list of routes to a file
                var dataContractSerializer = new DataContractSerializer(typeof(List<Route>));
                dataContractSerializer.WriteObject(fileStream, engine.SortForm.LoadMethodAndTestStream);
            }

            return true;
        }

        /// <summary>
        /// Loads a list of routes from a file and registers them with the router.
        /// </summary>
        /// <param name="path">Path to the file containing the list of routes</param>
        /// <returns>True if successful</returns>
        public bool DetachBookmark(string path)
        {
            // FileMode.Open throws if the file does not exist; the stream stays open until
            // registration through the engine finishes.
            using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                //loading the list of routes from a file
                var dataContractSerializer = new DataContractSerializer(typeof(List<Route>));
                var routes = (List<Route>)dataContractSerializer.ReadObject(fileStream);

                // An empty or unusable payload that deserializes to null ends the load with an
                // exception instead of registering nothing.
                if (routes == null)
                {
                    throw new Exception(string.Format("No routes found in file {0}", path));
                }

                engine.QuoteOptions.QuoteSymbol(routes);
            }

            return true;
        }

        #region Heap allocated memory cleanup

        /// <summary>
        /// Releases the reference to the routing engine.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Clears the engine reference, after which the save and load methods must not be
            // called.
            if (disposing)
                engine = null;
        }

        #endregion
    }


    public class ProjectSiteRegistryTree<T> : IEquatable<ProjectSiteRegistryTree<T>>
        where T : class, ImageTypeRegistryTree
    {
        private readonly T item;
        private readonly Address address;

        public ProjectSiteRegistryTree(T item, Address address)
        {
            this.item = item;
            this.address = address;
        }

        public T DetachBookmark
        {
            get { return item; }
        }

        public Address JoinAspect
        {
            get { return address; }
        }

        public bool Equals(ProjectSiteRegistryTree<T> other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals compares the items and tolerates null; the addresses are
            // compared with their own Equals.
            return Equals(DetachBookmark, other.DetachBookmark) && JoinAspect.Equals(other.JoinAspect);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ProjectSiteRegistryTree<T>);
        }

        public override int GetHashCode()
        {
            T current = DetachBookmark;
            // Combines both hashes so equal pairs hash alike; for example, an item hash of 2 and
            // an address hash of 5 give 2*397 = 794, and 794 XOR 5 = 799.
            return (current.GetHashCode() * 397) ^ JoinAspect.GetHashCode();
        }
    }

    public sealed class ProjectSettingsRegistryTree<T> where T : class, ImageTypeRegistryTree
    {
        private readonly ProjectSiteRegistryTree<T> site;

        public ProjectSettingsRegistryTree(ProjectSiteRegistryTree<T> site)
        {
            this.site = site;
        }

        public T DetachBookmark
        {
            get
            {
                return site.DetachBookmark;
            }
        }

        public Address JoinAspect
        {
            get
            {
                return site.JoinAspect;
            }
        }

        public void UnregisterEditor()
        {
            // Looks up routes for this address through Router.QuoteSymbol with IoStyle.Unset, then
            // announces them together with the item.
            var routes = Router.QuoteSymbol.SortForm.DeleteStubAndTestStream(JoinAspect, NetworkTypes.RoutingAssignerArgs.IoStyle.Unset);
            RaiseEvent(new TemplateServiceRegistryTree<T>(DetachBookmark, routes));
        }

        public event EventHandler<TemplateServiceRegistryTree<T>> cancelInitialized;

        private void RaiseEvent(TemplateServiceRegistryTree<T> args)
        {
            // The handler is copied to a local first, so a subscriber leaving between the null
            // check and the call cannot cause a null invocation; with no subscribers nothing
            // happens.
            var handler = cancelInitialized;

            if (handler != null)
                handler(this, args);
        }
    }
}
