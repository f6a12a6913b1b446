/*
 * Binding converter that splits a sequence into pages whose size comes from the converter
 * parameter, given as an int or a numeric string. GetPageSize reduces every parameter failure to
 * 0, which Convert then rejects together with negative sizes. The sequence is copied once, full
 * pages are cut from it in order, and any leftover items form one final shorter page. Each
 * rejected input yields UnsetValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using PRIRORA.Severity;

namespace PRIRORA.GUIUtils
{
	/// <summary>
	/// Converts an enumerable into a list of paged enumerables
	/// </summary>
	public class EnumerableToPagedEnumerableConverter : IValueConverter
	{
		private static readonly EnumerableToPagedEnumerableConverter instance = new EnumerableToPagedEnumerableConverter();
        public static EnumerableToPagedEnumerableConverter Instance
        {
            get
            {
                return instance;
            }
        }

		/// <summary>
		/// Converts a collection of objects into a collection of collections of the same objects
		/// </summary>
		/// <param name="value">The enumerable to be converter. Escpected to be an IEnumerable of object</param>
		/// <param name="parameter">An int or a string specifying the page size</param>
		/// <returns>A collection of collections of objects</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

			if (value == null) {
				// A null value returns UnsetValue without logging, unlike the other rejections.
				return DependencyProperty.UnsetValue;
			}

			var list = value as IEnumerable<object>;
			if (list == null)
			{
				SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "{0}: conversion requires an enumerable value argument", typeof(EnumerableToPagedEnumerableConverter));
				return DependencyProperty.UnsetValue;
			}

			// GetPageSize returns 0 when the parameter is missing or unusable, so this check
			// covers those cases as well as zero and negative sizes.
			int pageSize = GetPageSize(parameter);
			if (pageSize <= 0)
			{
				SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "EnumerableToPagedEnumerableConverter: Page size must be greater than 0");
				return DependencyProperty.UnsetValue;
			}

			// Copying first lets the source be enumerated only once and gives a fixed Count.
			var objList = list.ToList();
			// E.g. 10 items at page size 4 gives pageCount 2 and remainder 2, so pages hold items
			// 0-3, 4-7 and 8-9; an empty input gives an empty list.
			var pageCount = objList.Count / pageSize;
			var remainder = objList.Count % pageSize;
			var pagedEnumerableList = new List<IEnumerable<object>>();
			for(var i = 0; i < pageCount; i++)
			{
				// Each page is copied into its own list, so later changes to the source do not
				// show in the pages.
				pagedEnumerableList.Add(objList.Skip(i*pageSize).Take(pageSize).ToList());
			}
			if (remainder > 0)
			{
				pagedEnumerableList.Add(objList.Skip(pageCount * pageSize).Take(remainder).ToList());
			}

			return pagedEnumerableList;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "{0}: convert-back is not supported", typeof(EnumerableToPagedEnumerableConverter));
			return DependencyProperty.UnsetValue;
		}

		private int GetPageSize(object parameter)
		{
			int pageSize = 0;

			if (parameter == null)
			{
				SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "EnumerableToPagedEnumerableConverter: Page size must be specified in parameter");
				return 0;
			}

			var stringParameter = parameter as string;
			if (stringParameter != null)
			{
				// TryParse leaves pageSize at 0 on failure, which the caller rejects.
				if (!Int32.TryParse(stringParameter, out pageSize))
				{
					SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "EnumerableToPagedEnumerableConverter: Parameter must specify the page size. \"" + parameter + "\" cannot be cast to int");
				}
			}
			else
			{
				try
				{
					// Unboxing succeeds only for a boxed int; a boxed long or double throws and
					// pageSize stays 0.
					pageSize = (int)parameter;
				}
				catch (InvalidCastException)
				{
					SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "EnumerableToPagedEnumerableConverter: Parameter must specify the page size as a value that can be cast to int");
				}
			}
			return pageSize;
		}
	}
}
