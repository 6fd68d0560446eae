/*
 * Marks a class for MEF export under the ILivePlugin contract; as a MetadataAttribute its Key and
 * Priority become export metadata, of which ILivePluginMetadata reads Priority.
 */
using System;
using System.ComponentModel.Composition;

namespace WelbeLio.Plugins
{
    /// <summary>
    /// Exports a live tile as ILivePlugin under its key and priority.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class LivePluginExportAttribute : ExportAttribute, ILivePluginMetadata
    {
        /// <summary>
        /// With this constructor Key stays null and Priority stays 0.
        /// </summary>
        public LivePluginExportAttribute()
            : base(typeof(ILivePlugin))
        {
        }

        public LivePluginExportAttribute(string key, int priority)
            : base(typeof(ILivePlugin))
        {
            Key = key;
            Priority = priority;
        }

        public string Key { get; set; }

        public int Priority { get; set; }
    }
}
