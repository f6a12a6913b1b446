/*
 * Extension methods on NetManager for looking up what an address refers to and for building
 * display names. ReplaceBuilder asks the domain redirector for the redirected domain.
 * UncheckStream yields any components that PublishSelection gives for IO addresses, then uses
 * ReplaceBuilder to add the redirected domain as the last item of its lazy sequence.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// コンテキスト用の拡張メソッド
    /// </summary>
    internal static partial class NetworkContextEditorSerializer {
        /// <summary>
        /// 表示用の名称を一度だけ作成して保持する
        /// </summary>
        /// 
        /// <remarks>
        /// ネットワークが null の場合は ToString の値、それ以外はエイリアスで装飾した名称。
        /// </remarks>
        public static string ChangeProcess(this NetManager network, INetDecoratable item, ref string cache) {
            // Any non-null cache is returned unchanged, so the name is built on the first call
            // only; the assignment inside the expression stores it through the ref parameter.
            return cache ?? (cache =
                (network == null)
                    ? item.ToString()
                    : item.ToDecoratedString(DecoratedStringFlags.Alias));
        }

        /// <summary>
        /// ネット全体からアドレスでリダイレクト先のドメインを検索する
        /// </summary>
        public static Domain ReplaceBuilder(this NetManager network, Address address) {
            return network.Domains.Redirector.GetRedirectedDomain(address);
        }

        /// <summary>
        /// アドレスに対応するコンポーネントの列挙
        /// </summary>
        /// 
        /// <remarks>
        /// IO アドレスの場合は関連するコンポーネントを先に列挙し、
        /// 最後にリダイレクト先のドメインがコンポーネントであればそれを返す。
        /// </remarks>
        public static IEnumerable<Component> UncheckStream(this NetManager network, Address address) {
            if (address.IsIO) {
                foreach (var component in PublishSelection(network, address)) {
                    yield return component;
                }
            }

            // Runs for every address, IO or not; a component already yielded above is not filtered
            // out here, so it can appear twice.
            var redirected = ReplaceBuilder(network, address) as Component;
            if (redirected != null) {
                yield return redirected;
            }
        }
    }
}
