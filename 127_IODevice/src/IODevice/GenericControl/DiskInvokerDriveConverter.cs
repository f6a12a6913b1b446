/*
 * Holds an assigner function that pushes a list of integers to a selection-list display, and an
 * attribute that accepts a string without storing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    internal class SelectionListAssignerFunction : AssignerFunction
    {
        public SelectionListAssignerFunction(AssignerRegularity regularity)

            : base(CreateFunctionId(regularity), DisplayAs.SelectionList, EmptyValue, PRIRORA.NetworkTypes.InputValidity.Required, OutputValidity.AlwaysValid)
        {
        }

        /// <summary>
        /// Shared empty list that is shown until SendValues is first called.
        /// </summary>
        private static readonly IntListValueEventArgs EmptyValue = new IntListValueEventArgs(new List<int>());
        private static FunctionId CreateFunctionId(AssignerRegularity regularity)
        {
            // The function name is the regularity's text, but the id's own regularity is always
            // CurrentFunction, with regular and index 0.
            return new FunctionId(regularity.ToString(), AssignerRegularity.CurrentFunction, 0, 0);
        }
        public void SendValues(IEnumerable<int> values)
        {
            // The sequence is copied into a list at call time, so later changes to the source are
            // not sent.
            SendToDisplays(new IntListValueEventArgs(values.ToList()));
        }
        protected override void Input(ValueEventArgs e)
        {
        }
    }

    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
