using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PQA_PC
{
    /// <summary>
    /// INI file of [section] headers and key=value lines, read as ini["section"]["key"]. Names are
    /// case-insensitive; lines starting with ';' or '#' are comments.
    /// </summary>
    public class IniFile
    {
        private readonly Dictionary<string, IniSection> _sections = new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The named section; a missing one is created, so values can be assigned through it.
        /// </summary>
        public IniSection this[string section]
        {
            get
            {
                if (!_sections.TryGetValue(section, out var s))
                {
                    s = new IniSection();
                    _sections[section] = s;
                }
                return s;
            }
        }

        public void Load(string path)
        {
            _sections.Clear();
            var section = this[""];
            foreach (var raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    section = this[line.Substring(1, line.Length - 2).Trim()];
                    continue;
                }
                var eq = line.IndexOf('=');
                if (eq <= 0) continue;
                section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public void Save(string path)
        {
            var sb = new StringBuilder();
            foreach (var s in _sections)
            {
                if (s.Value.Values.Count == 0) continue;
                if (s.Key != "") sb.Append('[').Append(s.Key).Append(']').AppendLine();
                foreach (var kv in s.Value.Values)
                    sb.Append(kv.Key).Append('=').Append(kv.Value.Value).AppendLine();
                sb.AppendLine();
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }
    }

    public class IniSection
    {
        internal readonly Dictionary<string, IniValue> Values = new Dictionary<string, IniValue>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The value of the key; a missing key gives a value whose Value is null.
        /// </summary>
        public IniValue this[string key]
        {
            get => Values.TryGetValue(key, out var v) ? v : default;
            set => Values[key] = value;
        }
    }

    public struct IniValue
    {
        /// <summary>
        /// The text after '=', or null when the key is missing.
        /// </summary>
        public string Value;

        public IniValue(string value)
        {
            Value = value;
        }

        /// <summary>
        /// "true" or "false" (any case); anything else, or a missing key, gives valueIfInvalid.
        /// </summary>
        public bool ToBool(bool valueIfInvalid = false)
        {
            return bool.TryParse(Value, out var b) ? b : valueIfInvalid;
        }

        /// <summary>
        /// The text, or "" when the key is missing.
        /// </summary>
        public string GetString()
        {
            return Value ?? "";
        }

        public override string ToString()
        {
            return Value ?? "";
        }

        public static implicit operator IniValue(bool value)
        {
            return new IniValue(value ? "true" : "false");
        }

        public static implicit operator IniValue(string value)
        {
            return new IniValue(value);
        }
    }
}
