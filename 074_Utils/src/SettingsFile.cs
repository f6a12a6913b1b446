/*
 * Holds string settings in memory, keyed by name, and persists them as an XML file under
 * SystemFilePaths.IniFileDir. Load merges elements from the file into the dictionary without
 * overwriting keys already present. Save writes the whole dictionary back under an
 * "initialisation" root. The typed getter converts stored text with Convert.ChangeType, and
 * SetValue stores ToString output. Every dictionary access locks the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
    public class SettingsFile
    {
        private readonly string                   fileName;
        /// <summary>
        /// Keys are element names and values are element text; the same object is the lock for
        /// every member.
        /// </summary>
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();

        public SettingsFile( string fileName )
        {
            this.fileName = fileName;
        }

        public string FileName => fileName;

        public bool Load()
        {
            // The file always lives under SystemFilePaths.IniFileDir, so FileName is treated
            // as a relative name.
            var path = Path.Combine( SystemFilePaths.IniFileDir, FileName );

            // A missing file leaves the current settings untouched and reports failure.
            if( !File.Exists( path ) )
                return false;

            XDocument document;

            try
            {
                using( var fileStream = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.Read ) )
                {
                    document = XDocument.Load( fileStream );
                }
            }
            catch( Exception )
            {
                // Any read or parse error reports failure and adds nothing.
                return false;
            }

            if( document == null                )
                return true;

            if( document.Root             == null )
                return true;

            lock ( settings )
            {
                // Descendants walks all depths, so nested elements become keys too, and a parent's
                // Value is the joined text of its children. Keys already present win, so values
                // set before Load survive, and a later duplicate in the file is skipped.
                foreach( var item in document.Root.Descendants() )
                {
                    if( !settings.ContainsKey( item.Name.ToString() ) )
                    {
                        settings.Add( item.Name.ToString(), item.Value );
                    }
                }
            }

            return true;
        }

        public bool Save()
        {
            try
            {
                SystemFilePaths.CheckCreateDataDir( SystemFilePaths.IniFileDir, null, null, null );
                var path = Path.Combine( SystemFilePaths.IniFileDir, FileName );
                XDocument document;

                lock ( settings )
                {
                    // Built under the lock but saved outside it. A key that is not a valid XML
                    // name throws here and makes Save return false.
                    document = new XDocument(
                        new XElement( "initialisation",
                            settings.Select( kvp => new XElement( kvp.Key, kvp.Value ) ) ) );
                }

                document.Save( path );
            }
            catch( Exception )
            {
                return false;
            }

            return true;
        }

        public bool TryGetValue<T>( string key, out T value )
        {
            string item;
            lock ( this.settings )
            {
                if( this.settings.TryGetValue( key, out item ) )
                {
                    try
                    {
                        // Uses the current culture, so "42" read as int gives 42, while text that
                        // cannot convert falls through to default and false.
                        value = ( T )Convert.ChangeType( item, typeof( T ) );
                        return true;
                    }
                    catch( Exception )
                    {
                    }
                }
            }

            value = default( T );
            return false;
        }

        /// <summary>
        /// The compiler prefers this overload for a string out argument, so no conversion is
        /// attempted.
        /// </summary>
        public bool TryGetValue( string key, out string value )
        {
            lock ( this.settings )
            {
                return this.settings.TryGetValue( key, out value );
            }
        }

        public void SetValue<T>( string key, T value )
        {
            lock ( this.settings )
            {
                // ToString on a null value throws; bools are stored as "True" or "False", which
                // the typed getter can parse back.
                if( this.settings.ContainsKey( key ) )
                    this.settings[key] = value.ToString();
                else
                    this.settings.Add( key, value.ToString() );
            }
        }

        public void Remove( string key )
        {
            lock ( settings )
            {
                settings.Remove( key );
            }
        }

        public void Clear()
        {
            lock ( settings )
            {
                settings.Clear();
            }
        }
    }
}
