/*
 * Expression helpers that let view models name and create their assigner-bound children from
 * property lambdas instead of strings. A lambda such as () => Title gives both the current
 * instance and the name "Title". BuildVMsAndControlsDictionary pairs these for binding, while
 * MakeAssignmentToNewInstance turns the same lambda into one that assigns a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Helpers
{
    public static class VmHelpers
    {
        public static string GetMemberName<T>(Expression<Func<T>> expression)
        {
            // The body must be a plain member access; any other lambda body throws
            // InvalidCastException.
            var body = (MemberExpression) expression.Body;
            return body.Member.Name;
        }

        public static Dictionary<IBuildsAssignerControl, string> BuildVMsAndControlsDictionary(
            this List<Expression<Func<IBuildsAssignerControl>>> assignerControlsViewModels,
            string suffix = "")
        {
            var vmsAndControls = new Dictionary<IBuildsAssignerControl, string>();
            foreach (var function in assignerControlsViewModels)
            {
                // Each lambda is compiled and run to read the current value. Two lambdas yielding
                // the same instance make Add throw ArgumentException. With suffix "Out", () =>
                // Title maps to "TitleOut".
                var functionValue = function.Compile()();
                vmsAndControls.Add(functionValue, GetMemberName(function) + suffix);
            }

            return vmsAndControls;
        }

        public static NewExpression MakeConstructorCall<T>(Expression<Func<T>> expression)
        {
            return Expression.New(expression.Body.Type);
        }

        public static Expression<Func<T>> MakeAssignmentToNewInstance<T>(Expression<Func<T>> expression)
        {
            // The body's static type needs a public parameterless constructor, and the body must
            // be writable.
            var assignInstance = Expression.Assign(expression.Body, MakeConstructorCall(expression));
            var constructorCallWithAssignmentToProperty =
                Expression.Lambda<Func<T>>(assignInstance);

            return constructorCallWithAssignmentToProperty;
        }

        public static List<PRIRORA.UIFramework.ViewModel> BuildListOfNewInstances(
            List<Expression<Func<IBuildsAssignerControl>>> properties)
        {
            var result = properties.Select(x => MakeAssignmentToNewInstance(x).Compile()())
                .Cast<PRIRORA.UIFramework.ViewModel>().ToList();

            return result;
        }
    }
}
