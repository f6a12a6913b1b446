using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkDatabaseLib {
    /// <summary>
    /// Information about a published IService. Different from .NET's IPublicationContract
    /// as this is  a single endpoint, rather than a collection of endpoints per IServics,
    /// as we don't know if the binding is available to clients.
    /// </summary>
    public class ServiceInformation : ICloneable {
        /// <summary>
        /// Gets or sets the type name of the published IService.
        /// </summary>
        public string ServiceTypeName { get; set; }

        /// <summary>
        /// Gets the type name last part of the published IService.
        /// </summary>
        public string ServiceTypeNameLastPart => ServiceTypeName.Substring(ServiceTypeName.LastIndexOf('.') + 1);

        /// <summary>
        /// Gets or sets the binding addresses for the IService endpoint.
        /// </summary>
        public List<string> BaseAddresses { get; set; }

        /// <summary>
        /// Combines extra data from other instance.
        /// </summary>
        /// <param name="serviceInformation"></param>
        public void Combine(ServiceInformation serviceInformation) {
            // Duplicates are kept as is; the target's BaseAddresses must not be null or this
            // throws.
            foreach( var address in serviceInformation.BaseAddresses ) {
                // BaseAddesses should already exist.
                BaseAddresses.Add(address);
            }
        }

        /// <summary>
        /// Returns the first URI with a specific scheme or null if none.
        /// </summary>
        /// <param name="scheme"></param>
        /// <returns></returns>
        public System.Uri GetUri(string scheme) {
            foreach( var baseAddress in BaseAddresses ) {
                // Every address is parsed as it is visited, so a malformed string throws instead
                // of being skipped.
                System.Uri uri = new System.Uri(baseAddress);
                // The scheme match is case sensitive; Uri gives lower-case schemes, so pass e.g.
                // "net.tcp".
                if( uri.Scheme == scheme ) {
                    return uri;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the a list with all the URIs.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<System.Uri> GetAllUris() {
            List<System.Uri> result = new List<System.Uri>(BaseAddresses.Count);
            result.AddRange(BaseAddresses.Select(baseAddress => new System.Uri(baseAddress)));
            return result;
        }

        /// <summary>
        /// Gets a string containing all base addresses.
        /// </summary>
        public string BaseAddressesAsString => BaseAddressHelper.BaseAddressesAsString(BaseAddresses);

        /// <summary>
        /// Remove named pipe endpoints.
        /// </summary>
        public void RemoveNamedPipeEndpoints() {
            // A new list is built rather than removing in place, so a list shared with a clone or
            // caller is not changed.
            var newBaseAdresses = new List<string>();
            foreach( var address in BaseAddresses ) {
                if( new System.Uri(address).Scheme != System.Uri.UriSchemeNetPipe ) {
                    newBaseAdresses.Add(address);
                }
            }
            BaseAddresses = newBaseAdresses;
        }

        /// <summary>
        /// Returns true if the information contains at least one endpoint.
        /// We often find an IService type name with NO endpoints... because
        /// it only has a named pipe endpoint registered.
        /// </summary>
        /// <returns></returns>
        public bool HasAtLeastOneEndpoint() {
            // Counts what is left after RemoveNamedPipeEndpoints, so a service with only a named
            // pipe endpoint reports false.
            return BaseAddresses.Count >= 1;
        }

        /// <summary>
        /// Convenience wrapper to print info to console.
        /// </summary>
        /// <param name="preamble"></param>
        /// <param name="longform"></param>
        public void Show(string preamble, bool longform = true) {
            if( longform ) {
                Console.WriteLine("{0}{1} {2}", preamble, ServiceTypeName, BaseAddressesAsString);
            } else {
                Console.WriteLine("{0}{1} {2}", preamble, ServiceTypeNameLastPart, BaseAddressesAsString);
            }
        }

        /// <summary>
        /// Convenience method.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return ServiceTypeName + BaseAddressesAsString;
        }

        /// <summary>
        /// Create a clone
        /// </summary>
        public object Clone() {
            return new ServiceInformation {
                ServiceTypeName = ServiceTypeName,
                BaseAddresses = new List<string>(BaseAddresses)
            };
        }
    }
}
