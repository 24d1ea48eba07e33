/*
 * GetIniFile reads the whole file once, when it is constructed, and answers every lookup from that
 * snapshot. SetInifile reads and rewrites the whole file on every single write. Both go through
 * IniLines to read lines and find sections and keys, so a key written by one is found by the other
 * by the same matching rules. A GetIniFile made before a write does not see that write; a new one
 * has to be constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalviVel
{
    /// <summary>
    /// Reads an ini-style file as the Windows profile calls do: section and key names match
    /// without regard to case, values are read without surrounding blanks, and a missing file,
    /// section or key gives the default. Nothing here throws.
    /// </summary>
    public class GetIniFile : IDisposable
    {
        /// <summary>
        /// This snapshot is never reloaded. Dispose empties it, so lookups made after Dispose
        /// return their defaults.
        /// </summary>
        private string[] _lines;

        public GetIniFile(string path)
        {
            _lines = IniLines.Read(path);
        }

        /// <summary>
        /// Names come back trimmed and in file order, and a section that appears twice is listed
        /// twice.
        /// </summary>
        public string[] GetAllSection()
        {
            List<string> names = new List<string>();
            foreach (string line in _lines)
            {
                string name = IniLines.SectionName(line);
                if (name != null)
                {
                    names.Add(name);
                }
            }
            return names.ToArray();
        }

        public string GetStrValue(string section, string key, string defaultValue)
        {
            int i = IniLines.FindKey(_lines, section, key);
            if (i < 0)
            {
                return defaultValue;
            }
            // The value is everything after the first '=', trimmed. For example, "Name = Living
            // Room TV " gives "Living Room TV", and any later '=' stays part of the value.
            return _lines[i].Substring(_lines[i].IndexOf('=') + 1).Trim();
        }

        public int GetIntValue(string section, string key, int defaultValue)
        {
            int value;
            // A missing key gives "", which fails TryParse just as "one" does, so both fall back
            // to defaultValue.
            if (int.TryParse(GetStrValue(section, key, ""), out value))
            {
                return value;
            }
            return defaultValue;
        }

        public void Dispose()
        {
            _lines = new string[0];
        }
    }

    /// <summary>
    /// Writes an ini-style file as the Windows profile calls do: each write lands in the file at
    /// once, replacing the key in place or adding it at the end of its section, and the section
    /// at the end of the file. A write that fails is dropped.
    /// </summary>
    public class SetInifile : IDisposable
    {
        private readonly string _path;

        public SetInifile(string path)
        {
            _path = path;
        }

        public void SetStrValue(string section, string key, string value)
        {
            // Each call starts from the file as it is now, so edits made to it between writes are
            // kept. A missing or unreadable file starts an empty list.
            List<string> lines = new List<string>(IniLines.Read(_path));
            string entry = key + "=" + value;
            // Only the first match is replaced: the first matching key in the first matching
            // section. Any later duplicate is left as it was.
            int i = IniLines.FindKey(lines, section, key);
            if (i >= 0)
            {
                lines[i] = entry;
            }
            else
            {
                int start = IniLines.FindSection(lines, section);
                if (start < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(entry);
                }
                else
                {
                    // end moves to just past the last non-blank line of the section, so blank
                    // lines that separate sections stay after the new key. Example: with "[A]",
                    // "x=1", "", "[B]", start is 0, end becomes 2, and the entry goes in before
                    // the blank line.
                    int end = start + 1;
                    for (int k = start + 1; k < lines.Count && IniLines.SectionName(lines[k]) == null; k++)
                    {
                        if (lines[k].Trim() != "")
                        {
                            end = k + 1;
                        }
                    }
                    lines.Insert(end, entry);
                }
            }

            try
            {
                File.WriteAllLines(_path, lines.ToArray());
            }
            catch
            {
            }
        }

        public void SetIntValue(string section, string key, int value)
        {
            SetStrValue(section, key, value.ToString());
        }

        /// <summary>
        /// bool.ToString writes "True" or "False".
        /// </summary>
        public void SetBoolVale(string section, string key, bool value)
        {
            SetStrValue(section, key, value.ToString());
        }

        public void Dispose()
        {
        }
    }

    internal static class IniLines
    {
        public static string[] Read(string path)
        {
            try
            {
                return File.ReadAllLines(path);
            }
            catch
            {
                // A file that cannot be read looks like an empty file, so every search misses and
                // every read gives its default.
                return new string[0];
            }
        }

        public static string SectionName(string line)
        {
            string text = line.Trim();
            if (text.StartsWith("[") && text.EndsWith("]"))
            {
                // "[ Tuner ]" gives "Tuner" and "[]" gives "". A line that is not bracketed gives
                // null, which callers use to tell keys from headers.
                return text.Substring(1, text.Length - 2).Trim();
            }
            return null;
        }

        public static int FindSection(IList<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                // The match is ordinal and ignores case, and the first matching header wins.
                if (string.Equals(SectionName(lines[i]), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        public static int FindKey(IList<string> lines, string section, string key)
        {
            int start = FindSection(lines, section);
            if (start < 0)
            {
                return -1;
            }
            // The scan ends at the next section header, so a key of the same name in another
            // section is never matched.
            for (int i = start + 1; i < lines.Count && SectionName(lines[i]) == null; i++)
            {
                int eq = lines[i].IndexOf('=');
                // eq > 0 skips lines with no '=' and lines that begin with '='. The key part is
                // trimmed, so "Model = 1" matches "Model".
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
