using System;
using System.Collections.Generic;
using System.IO;
using solritra.legacy.troller.common.rest;

namespace solritra.legacy.troller.common.configuration
{
    /// <summary>
    /// The troller's settings file: plain "[section]" and "key=value" lines. Every call reads the
    /// file again and every change writes it at once, so several instances stay in step.
    /// </summary>
    public class INIFile
    {
        public const string CONFIGURATION_SECTION = "SOLRITRA";
        public const string PLUGIN_CONFIGURATION_SECTION = "Plugin";
        public const string SOLRITRA_URL = "SOLRITRAUrl";
        public const string SOLRITRA_USER = "SOLRITRAUser";
        public const string SOLRITRA_PASSWORD = "SOLRITRAPassword";
        public const string SOLRITRA_TROLLER_ID = "SOLRITRATrollerID";
        public const string SOLRITRA_MAX_DELETE_SEGMENT = "SOLRITRAMaxDeleteSegment";

        private static readonly object fileLock = new object();
        private string path;

        public INIFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Lies in the folder of SolritraTimeZones.SolritraTimeZoneDataFile.
        /// </summary>
        public static string configFile
        {
            get { return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(SolritraTimeZones.SolritraTimeZoneDataFile), "LegacyTroller.ini"); }
        }

        public string GetValue(string section, string key)
        {
            return GetValue(section, key, "");
        }

        /// <summary>
        /// Returns defaultValue, which may be null, when the key is missing.
        /// </summary>
        public string GetValue(string section, string key, string defaultValue)
        {
            lock (fileLock)
            {
                List<string> lines = readLines();
                int sectionEnd;
                int index = findKey(lines, section, key, out sectionEnd);
                if (index < 0)
                {
                    return defaultValue;
                }
                return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        public void SetValue(string section, string key, string value)
        {
            write(section, key, key + "=" + value);
        }

        public void deleteKeyValue(string section, string key)
        {
            write(section, key, null);
        }

        /// <summary>
        /// Replaces the key's line with newLine, or removes it when newLine is null. A new key goes
        /// at the end of its section, and a new section at the end of the file.
        /// </summary>
        private void write(string section, string key, string newLine)
        {
            lock (fileLock)
            {
                List<string> lines = readLines();
                int sectionEnd;
                int index = findKey(lines, section, key, out sectionEnd);
                if (index >= 0)
                {
                    if (newLine == null)
                    {
                        lines.RemoveAt(index);
                    }
                    else
                    {
                        lines[index] = newLine;
                    }
                }
                else if (newLine != null)
                {
                    if (sectionEnd < 0)
                    {
                        lines.Add("[" + section + "]");
                        sectionEnd = lines.Count;
                    }
                    lines.Insert(sectionEnd, newLine);
                }
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
                File.WriteAllLines(path, lines);
            }
        }

        private List<string> readLines()
        {
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
        }

        /// <summary>
        /// Gives the line of the key in the section, or -1. sectionEnd is the line after the
        /// section's last entry, or -1 when the section is missing. Names ignore case.
        /// </summary>
        private int findKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    inSection = String.Equals(line, "[" + section + "]", StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                }
                else if (inSection && line.Length > 0)
                {
                    sectionEnd = i + 1;
                    int equals = line.IndexOf('=');
                    if (equals > 0 && String.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
