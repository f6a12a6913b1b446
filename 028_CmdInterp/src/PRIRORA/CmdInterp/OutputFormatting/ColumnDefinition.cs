/*
 * Describes one table column: a header and a selector that turns an element of type T into the
 * cell's value. The Build helpers wrap a user selector so that a missing component or an element
 * of the wrong type yields a fallback value instead of reaching that selector. Tabulator reads
 * Header and calls ValueSelector once per element.
 */
using System;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp.OutputFormatting
{
    public class ColumnDefinition<T> {
        /// <summary>
        /// Any object may be returned; Tabulator prints it with ToString and shows a null as an
        /// empty cell.
        /// </summary>
        public delegate object SelectValue(T element);

        readonly string m_header;
        readonly SelectValue m_valueSelector;

        public ColumnDefinition(string header, SelectValue valueSelector) {
            PriroraAssert.Assert(header != null, "ColumnDefinition: header must not be null!");
            PriroraAssert.Assert(valueSelector != null, "ColumnDefinition: valueSelector must not be null!");

            m_header = header;
            m_valueSelector = valueSelector;
        }

        public string Header {
            get {
                PriroraAssert.Assert(m_header != null, "ColumnDefinition.Header: m_header should not be null!");
                return m_header;
            }
        }

        public SelectValue ValueSelector {
            get {
                PriroraAssert.Assert(m_valueSelector != null, "ColumnDefinition.ValueSelector: m_valueSelector should not be null!");
                return m_valueSelector;
            }
        }

        /// <summary>
        /// Selects in two steps, element to component and then component to value, for values that
        /// live on an object reachable from T.
        /// </summary>
        public static ColumnDefinition<T> Build<TComponent>(string header, Func<T, TComponent> getComponent, Func<TComponent, object> selectValueFromComponent, object defaultValue = null)
            where TComponent : class {
            PriroraAssert.Assert(header != null, "ColumnDefinition.Build: header must not be null!");
            PriroraAssert.Assert(getComponent != null, "ColumnDefinition.Build: getComponent must not be null!");
            PriroraAssert.Assert(selectValueFromComponent != null, "ColumnDefinition.Build: selectValueFromComponent must not be null!");

            return new ColumnDefinition<T>(
                header,
                element => {
                    var component = getComponent(element);
                    // A null component skips selectValueFromComponent and yields defaultValue,
                    // which is null unless given and then renders as an empty cell.
                    if(component == null) {
                        return defaultValue;
                    }

                    return selectValueFromComponent(component);
                }
            );
        }

        //Useful for props on derived types that are not required to be inherited from a base class.
        public static ColumnDefinition<T> Build<TCast>(string header, Func<TCast, object> selectValueFromCast, object defaultValue = null)
            where TCast : class {
            PriroraAssert.Assert(header != null, "ColumnDefinition.Build: header must not be null!");
            PriroraAssert.Assert(selectValueFromCast != null, "ColumnDefinition.Build: selectValueFromComponent must not be null!");

            var result = new ColumnDefinition<T>(
                header,
                element => {
                    // The as cast gives null both for a null element and for one not of type
                    // TCast, so both get defaultValue; the class constraint is what permits as
                    // here.
                    var targetAsTCast = element as TCast;
                    if(targetAsTCast == null) {
                        return defaultValue;
                    }

                    return selectValueFromCast(targetAsTCast);
                }
            );
            PriroraAssert.Assert(result != null, "ColumnDefinition.Build: result should not be null!");
            return result;
        }

    }
}
