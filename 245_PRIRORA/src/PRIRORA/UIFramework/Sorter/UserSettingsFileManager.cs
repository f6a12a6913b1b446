using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.UIFramework.Sorter
{
    /// <summary>
    /// Manager base for serialized <code>T</code>-objects in <c>certain-user-specific</c> <see cref="SystemFilePaths.ProductPerUserHiddenDataDir"/>
    /// Prefix for the corresponding config files is provided by <see cref="PRIRORA.UtilsLib.ProcessUtil.ExecutableName"/>
    /// <br/>
    /// <small>
    /// Note: deserialization requires to use the exact same generic parameter for
    /// <see cref="FileSerializableObject{T}.SerializeViaDataContractSerializer{T}(T,System.String,System.Type[])"/>
    /// and <see cref="FileSerializableObject{T}.DeserializeViaDataContractSerializer(System.String,System.Type[])"/>
    /// as e.g. relevant for class hierarchies.
    /// As a consequence, use <code>FileSerializableObject.SerializeViaDataContractSerializer()
    /// instead of <i>SerializableObject.SerializeViaDataContractSerializer()</i></code>
    /// </small>
    /// </summary>
    /// <typeparam name="T">A reference type which can be instantiated by the compiler
    /// (see <a href="https://msdn.microsoft.com/en-us/library/sbbt4032.aspx"/>).
    /// If you encounter compiler name conflicts use <code>object</code> as type argument.
    /// </typeparam>
	public abstract class UserSettingsFileManager<T> where T : class
	{
		/// <summary>
		/// Fixed once at construction, so every read and write of one instance uses the same file.
		/// </summary>
		private readonly string configFilePath = null;

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("UserSettingsFileManager");

		/// <summary>Computes the config file path from <see cref="SystemFilePaths.ProductPerUserHiddenDataDir"/></summary>
		protected UserSettingsFileManager()
		{
			// The file name is derived from the process name, so two executables sharing this
			// folder each keep a separate file.
			var fileName = ProcessUtil.ExecutableName + "UserSettings.cfg";
			configFilePath = Path.Combine(SystemFilePaths.ProductPerUserHiddenDataDir, fileName);
		}

		/// <summary>
		/// The path to the config file
		/// </summary>
		public string ConfigFilePath
		{
			get { return configFilePath; }
		}

	    /// <summary>
	    /// Deserializes the config file to an instance of <typeparamref name="T"/>
	    /// </summary>
	    /// <returns>The deserialized object or <code>null</code> if the config file does not exist
	    /// or cannot be read; logs any exceptions.</returns>
	    public T ReadFromConfigFile()
	    {
	        // Every failure, whether deserialization or file access, ends in the null return
	        // below. Callers must therefore treat null both as "no file" and as "unreadable file".
	        try
	        {
	            // A missing file is not an error; it falls through to the null return without
	            // logging.
	            if (File.Exists(configFilePath))
	            {
	                return FileSerializableObject<T>.DeserializeViaDataContractSerializer(configFilePath);
	            }
	        }
	        catch (Exception ex)
	        {
	            UserSettingsFileManager<T>.traceSource.TraceEvent(TraceEventType.Warning, 0,
	                "UserSettingsFileManager: failed reading user settings from file:\n{0}", ex);
	            Console.WriteLine();
	        }

	        return null;
	    }

        /// <summary>
        /// Serializes via <see cref="FileSerializableObject{T}.SerializeViaDataContractSerializer{T}"/> of class
        /// <see cref="FileSerializableObject{T}"/> the <paramref name="settingsToWrite"/>
        /// to the corresponding path in <see cref="ConfigFilePath"/>
        /// </summary>
        /// <param name="settingsToWrite">UserSettings object to serialize</param>
        /// <returns><code>true</code> on success, <code>false</code> on error</returns>
        public bool WriteToConfigFile(T settingsToWrite)
	    {
            // The write errors are caught and logged inside, so callers only see the boolean
            // result.
            return WriteToFile(settingsToWrite, configFilePath);
	    }

        /// <summary>
        /// See <see cref="FileSerializableObject{T}.SerializeViaDataContractSerializer{T}"/> for details on serialization
        /// </summary>
        /// <param name="settings">The settings object to serialize</param>
        /// <param name="filePath">See <see cref="FileSerializableObject{T}.SerializeViaDataContractSerializer{T}"/></param>
        /// <returns><code>true</code> on success, <code>false</code> on exception to capture and log </returns>
        private bool WriteToFile(T settings, string filePath)
        {
            try
            {
                // Serializes with T as the generic parameter so that reading back with the same T
                // works for derived classes, as the class summary explains.
                FileSerializableObject<T>.SerializeViaDataContractSerializer(settings, filePath);
                return true;
            }
            catch (Exception ex)
            {
                // Logged at Error level, unlike read failures which are Warnings, since a failed
                // write loses the user's choice.
                UserSettingsFileManager<T>.traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Error: encountered exception writing user settings to {0}:\n{1}", filePath, ex);
            }

            return false;
        }
    }
}
