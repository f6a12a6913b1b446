/*
 * Saves and loads the whole route set as an XML file with DataContractSerializer, using
 * List<Route> as the contract in both directions. Saving reads RouteDatabase.Instance.All, and
 * loading hands the deserialized list to the router's RoutingServer through AllocateEditor.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// XML直列化での経路情報のファイル保存と読み込み
    /// </summary>
    internal sealed class ProcessTypeEditorSerializer : IDisposable {
        private PRIRORA.RoutingEngine.Router router;

        public ProcessTypeEditorSerializer(PRIRORA.RoutingEngine.Router router) {
            this.router = router;
        }

        /// <summary>
        /// 全経路情報をファイルに書き出す
        /// </summary>
        public bool ReplaceBuilder(string path) {
            // File.Create overwrites an existing file; I/O and serialization errors propagate, so
            // true is the only value returned.
            using (var stream = File.Create(path)) {
                new DataContractSerializer(typeof(List<Route>)).WriteObject(stream, RouteDatabase.Instance.All);
            }
            return true;
        }

        /// <summary>
        /// ファイルから経路情報を読み込んでルーターに渡す
        /// </summary>
        public bool PublishSelection(string path) {
            // FileMode.Open throws if the file does not exist, and a null result read from the
            // file raises an Exception naming the path.
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read)) {
                var routes = (List<Route>)new DataContractSerializer(typeof(List<Route>)).ReadObject(stream);
                if (routes == null) {
                    throw new Exception(string.Format("No routes found in file {0}", path));
                }
                router.RoutingServer.AllocateEditor(routes);
            }
            return true;
        }

        public void Dispose() {
            Dispose(true);
        }

        private void Dispose(bool disposing) {
            if (disposing) {
                // Only drops the router reference, the single field this class holds.
                router = null;
            }
        }
    }
}
