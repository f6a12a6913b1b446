using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FileAssignerArgs.Display.Metadata;


namespace PRIRORA.GUIUtils
{
	/// <summary>
	/// Converts the file metadata type to a brush resource.
	/// </summary>
	public class FileMetadataToBrushConverter : IValueConverter
	{
		#region Constructors

		/// <summary>
		/// Instances share the static brush table and default brush.
		/// </summary>
		public FileMetadataToBrushConverter() { }

		#endregion // Constructors

		#region Instance

		private static readonly FileMetadataToBrushConverter s_instance = new FileMetadataToBrushConverter();
		private static readonly Brush DefaultBrushResource = Brushes.White;
		/// <summary>
		/// The resources are looked up once, when this class is first used, so Application.Current
		/// must exist and hold these brush keys by then, or type initialisation fails.
		/// </summary>
		private static readonly Dictionary<ClientDataType, Brush> s_offlineConfigBrushes = new Dictionary<ClientDataType, Brush>()
		{
			{
				ClientDataType.IoDatabase,
				FindBrushResource("IoDatabaseScopeBrush")
			},
			{
				ClientDataType.TempestEngine,
				FindBrushResource("TempestEngineScopeBrush")
			},
			{
				ClientDataType.Surface,
				FindBrushResource("SurfaceScopeBrush")
			},
		};

		/// <summary>
		/// The Single instance of this converter class
		/// </summary>
		public static FileMetadataToBrushConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		#endregion // Instance

		#region Helper Functions

		static private Brush FindBrushResource(string resourceName)
		{
			// FindResource throws when the key is missing, and the cast fails if the resource is
			// not a Brush.
			return (Brush)Application.Current.FindResource(resourceName);
		}

		/// <summary>
		/// Looks up the brush for a client data type. If there is none, returns the default brush.
		/// </summary>
		/// <param name="clientType">The client data type to look up.</param>
		static private Brush GetClientTypeBrush(ClientDataType clientType)
		{
			// Client types outside the table, such as any new enum member, get the white default
			// brush.
			if (s_offlineConfigBrushes.ContainsKey(clientType))
			{
				return s_offlineConfigBrushes[clientType];
			}
			else
			{
				return DefaultBrushResource;
			}
		}

		#endregion // Helper Functions

		#region IValueConverter Members

		/// <summary>
		/// Converts from file metadata to an application brush resource based on its client data type.
		/// If there is no brush for it, returns the default (white) brush.
		/// </summary>
		/// <returns>An application brush resource.</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is FileMetadata)
			{
				// Only offline configuration metadata carries a client type; other FileMetadata
				// subtypes always get the default brush.
				if (value is OfflineConfigFileMetadata)
				{
					OfflineConfigFileMetadata metadataValue = value as OfflineConfigFileMetadata;

					return GetClientTypeBrush(metadataValue.ClientType);
				}

				return DefaultBrushResource;
			}
			else
			{
				// Null also lands here because "is" fails on null, and the trace then logs a null
				// type.
				global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0,
													"FileMetadataToBrushConverter: Cannot convert this type {0}",
													value != null ? value.GetType() : null);
				return DependencyProperty.UnsetValue;
			}
		}

		/// <summary>
		/// Converting back is not supported.
		/// </summary>
		/// <returns>DependencyProperty.UnsetValue.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0,
												"FileMetadataToBrushConverter: ConvertBack not supported");
			return DependencyProperty.UnsetValue;
		}

		#endregion
	}
}
