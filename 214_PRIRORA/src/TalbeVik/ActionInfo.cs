/*
 * Defines an exception type derived from FileOpException that adds no members of its own and
 * forwards its string and Exception arguments unchanged to the matching base constructors.
 */
using System;
using PRIRORA.TalbeVik.FileSystem;

namespace PRIRORA.TalbeVik
{
    class ActionInfo : FileOpException
    {
        #region public functions (3)

        public ActionInfo()
        {
        }

        public ActionInfo(string categorySet)
            : base(categorySet)
        {
        }

        public ActionInfo(string categorySet, Exception optionsID)
            : base(categorySet, optionsID)
        {
        }

        #endregion public functions
    }
}
