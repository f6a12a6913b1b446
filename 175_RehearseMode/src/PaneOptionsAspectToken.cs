/*
 * Abstract base giving the TemplateContextAspectToken members that supply nothing: ReduceSelection
 * and BatchBuildTemplate yield empty sequences, and PublishClient throws NotSupportedException.
 * With this empty selection, MenuSettingsAspectToken.AttachFile yields an empty array without
 * calling PublishClient.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;

    internal abstract class PaneOptionsAspectToken : TemplateContextAspectToken
    {
        public abstract event EventHandler<DiskListAspectToken> activeFont;

        public IEnumerable<AssignerRegularity> ReduceSelection
        {
            get
            {
                yield break;
            }
        }

        public SubHost PublishClient(AssignerRegularity regularity)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<int> BatchBuildTemplate(AssignerRegularity regularity)
        {
            yield break;
        }
    }
}
