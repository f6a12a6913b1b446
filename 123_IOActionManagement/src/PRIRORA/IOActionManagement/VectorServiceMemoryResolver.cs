/*
 * Output-action form of the shared registry base. It limits recorded hosts to OutputAction types
 * and adds nothing else.
 */
using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
    internal abstract class VectorServiceMemoryResolver<actionHost> : ConfigDesignerMemoryResolver<actionHost>
        where actionHost : OutputAction
    {

        #region Constructors

        protected VectorServiceMemoryResolver()
        {
        }

        #endregion

    }
}
