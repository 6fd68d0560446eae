/*
 * Reads and writes one settings object of any type with XmlSerializer. Load gives a new T when the
 * file is missing or reading fails with IOException or InvalidOperationException, the exception
 * XmlSerializer wraps bad XML in.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace OneClickCareBL
{
    /// <summary>
    /// Keeps one settings object as XML in a file; a missing or unreadable file gives the defaults.
    /// </summary>
    public static class SettingsFile
    {
        public static T Load<T>(string path) where T : new()
        {
            try
            {
                if (File.Exists(path))
                {
                    using (FileStream stream = File.OpenRead(path))
                    {
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (IOException)
            {
            }
            return new T();
        }

        public static void Save<T>(string path, T settings)
        {
            // Creates any missing folders of the path; an existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // File.Create overwrites an existing file from its start.
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, settings);
            }
        }
    }
}
