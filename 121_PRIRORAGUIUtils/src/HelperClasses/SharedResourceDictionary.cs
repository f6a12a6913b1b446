/*
 * Makes repeated XAML references to the same resource dictionary share one loaded copy.
 * SharedResourceDictionary hides ResourceDictionary.Source. The first instance given a URI loads
 * it through the base setter and registers itself in the process-wide
 * SharedResourceDictionaryManager. Later instances given the same URI load nothing and merge that
 * first instance instead. In design mode the setter loads normally and registers nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using PRIRORA.UtilsLib;
using System.Diagnostics.Contracts;
// ReSharper disable UnusedMember.Global

namespace PRIRORA.GUIUtils.HelperClasses
{
    public class SharedResourceDictionaryManager
    {
        /// <summary>
        /// Keys use Uri equality, so the same file referenced through differently formed URIs is
        /// loaded separately.
        /// </summary>
        private readonly Dictionary<Uri, ResourceDictionary> _sharedDictionaries;

        /// <summary>
        /// Lazy creates the manager on the first Instance access.
        /// </summary>
        private static readonly Lazy<SharedResourceDictionaryManager> _instance = new Lazy<SharedResourceDictionaryManager>(() => new SharedResourceDictionaryManager());

        public static SharedResourceDictionaryManager Instance => _instance.Value;

        private SharedResourceDictionaryManager()
        {
            _sharedDictionaries = new Dictionary<Uri, ResourceDictionary>();
        }

        public void AddDictionary(Uri uri, ResourceDictionary dictionary)
        {
            // Dictionary.Add throws ArgumentException on a duplicate URI, which is why the Source
            // setter checks HasDictionaryByUri first.
            _sharedDictionaries.Add(uri, dictionary);
        }

        public bool HasDictionaryByUri(Uri uri)
        {
            return _sharedDictionaries.ContainsKey(uri);
        }

        public ResourceDictionary GetDictionaryByUri(Uri uri)
        {
            // Throws KeyNotFoundException for a URI that has not been registered.
            return _sharedDictionaries[uri];
        }
    }

    // A subclass of ResourceDictionary that  ensures that only one (shared) instance of each dictionary that is sourced by
    // an instance of this class is ever loaded.
    public class SharedResourceDictionary : ResourceDictionary
    {
        private Uri _uri;

        /// <summary>
        /// The new keyword only hides the base property, so code that reads Source through a
        /// ResourceDictionary reference gets the base value.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Uri Source
        {
            get => _uri;

            set
            {
                if (ProcessUtil.IsInDesignMode)
                {
                    // ReSharper disable once RedundantNameQualifier
                    base.Source = value;
                }
                else
                {
                    // Stored even when merging, so the getter returns the requested URI although
                    // base.Source stays unset.
                    _uri = value;
                    if (!SharedResourceDictionaryManager.Instance.HasDictionaryByUri(value))
                    {
                        // ReSharper disable once RedundantNameQualifier
                        base.Source = value;
                        SharedResourceDictionaryManager.Instance.AddDictionary(value, this);
                    }
                    else
                    {
                        // Merging the registered instance exposes its resources without parsing
                        // the file again.
                        MergedDictionaries.Add(SharedResourceDictionaryManager.Instance.GetDictionaryByUri(value));
                    }
                }
            }
        }
    }
}
