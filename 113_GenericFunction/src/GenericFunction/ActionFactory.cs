/*
 * Specializes the range-limited real value for whole numbers: the constructor sets a rounding step
 * of 1, and UpdateNode reads the current value back as an int.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class ActionFactory : StoreProvider
    {
        public ActionFactory(RealValueEventArgs childHandler, double sessionPosition, double idInstance, double userDataAvailable = double.NaN, double containerInstance = double.NaN)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance)
        {
            // Passing true stores the step of 1 without calling ExitStream on the current display
            // value.
            FreeTreeNode(1, true);
        }
        
        private void CleanCommand()
        {
        }

        public int UpdateNode
        {
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 gives 2 and
            // 3.5 gives 4.
            get { return Convert.ToInt32(((RealValueEventArgs)CurrentValue).RealValue); }
        }

        public void FreeTreeNode(int childHandler, bool sessionPosition = false)
        {
            // Because the argument is a double, this call resolves to the base
            // FreeTreeNode(double?, bool) and not back to this overload.
            FreeTreeNode(Convert.ToDouble(childHandler), sessionPosition);
        }
    }
}
