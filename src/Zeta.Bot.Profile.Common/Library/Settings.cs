/*
 * Keeps an INI-style file as an in-memory list of lines and reads or changes keys under bracketed
 * section headers, matching section and key names without regard to case. The constructor that
 * takes a file name loads the file at once. Reads only scan the held lines and never reload the
 * file, while every write and EraseSection edits the list and then rewrites the whole file through
 * Save. Typed reads and writes store booleans as 0 or 1 and integers as decimal text. LoadSetting
 * and SaveSetting move values between those keys and WinForms controls, choosing the property by
 * the control's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace Settings
{
    public class Ini
    {
        /// <summary>
        /// Raw file lines in order, with headers, comments and blanks included; every lookup and
        /// edit works on this list, and the file on disk changes only when Save runs.
        /// </summary>
        List<string> LINES = new List<string>();
        string PATH = string.Empty;
        bool _Unicode = false;

        public Ini(string filename)
        {
            PATH = filename;
            Load();
        }

        /// <summary>
        /// With no path, Load finds no file and leaves the list empty; Path must be set before any
        /// write, since each write calls Save.
        /// </summary>
        public Ini() { PATH = null; }

        public bool Unicode { get { return _Unicode; } set { _Unicode = value; } }
        public string Path { get { return PATH; } set { PATH = value; } }


        /// <summary>
        /// Opens with FileShare.ReadWrite so the file can be read while another process holds it
        /// open for writing; UTF-8 is the fallback and the reader still honours a byte order mark.
        /// ReadLine splits on CR, LF or CRLF and drops the terminators.
        /// </summary>
        public string[] WriteSafeReadAllLines(String path, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = System.Text.Encoding.UTF8;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(stream, encoding))
            {
                List<string> file = new List<string>();
                while (!sr.EndOfStream)
                    file.Add(sr.ReadLine());
                return file.ToArray();
            }
        }


        public void Load()
        {
            // Clearing first means a missing file gives an empty list rather than leaving stale
            // lines.
            LINES.Clear();

            if (File.Exists(PATH))
                LINES.AddRange(WriteSafeReadAllLines(PATH));
        }

        public void Save()
        {
            // Rewrites the whole file from the list, so lines that were never parsed as keys, such
            // as comments, stay where they were.
            File.WriteAllLines(PATH, LINES.ToArray());
        }

        /// <summary>
        /// Returns the value of the first ky line inside the first sct section, dv when that
        /// section or the file ends without it, and null if the scan throws.
        /// </summary>
        string get_hash(string sct, string ky, string dv)
        {
            bool _in = false; // in the Section

            try                 // For strings that are malformed.
            {
                foreach (string x in LINES)
                {
                    if (!_in)
                    {
                        if (x.StartsWith("["))
                        {
                            // A header counts only if splitting on brackets gives three parts:
                            // "[Main]" gives "", "Main", "", while "[a[b]" gives four and is
                            // skipped; text after the closing bracket lands in the third part and
                            // is ignored.
                            string[] Tmp = x.Split(new char[] { '[', ']' });

                            if (Tmp.Length == 3 && Tmp[1].ToLower() == sct.ToLower())
                                _in = true;
                        }
                    }
                    else
                    {
                        // The next header closes the section, so a later section with the same
                        // name is never searched.
                        if (x.StartsWith("["))
                            return dv;

                        // Splits at the first '=' only, so values may hold '='; the key is not
                        // trimmed, so "Key = 1" has the key "Key " and will not match "Key".
                        string[] Tmp = x.Split(new char[] { '=' }, 2);

                        if (Tmp.Length == 2 && Tmp[0].ToLower() == ky.ToLower())
                            return Tmp[1];
                    }
                }

                return dv;
            }
            catch (Exception) { }
            return null;        // The originaly file was malformed, so doesn't matter.
        }

        /// <summary>
        /// Removes the matched header and every line up to the next header or the end of the list,
        /// then saves; the file is rewritten even when no section matched.
        /// </summary>
        public void EraseSection(string section)
        {
            bool _in = false;
            bool found = false;
            int start_line = -1;
            int end_line = -1;
            try
            {
                for (int i = 0; i < LINES.Count; i++)
                {
                    var x = LINES[i];
                    if (x.StartsWith("["))
                    {
                        string[] Tmp = x.Split(new char[] { '[', ']' });

                        if (Tmp.Length == 3 && Tmp[1].ToLower() == section.ToLower())
                        {
                            _in = true;
                            found = true;
                            start_line = i;
                            continue;
                        }
                    }
                    if (_in && x.StartsWith("["))
                    {
                        // Stopping one line short keeps the following header in the file.
                        end_line = i - 1;
                        break;
                    }
                }

                if (found)
                {
                    if (end_line == -1)
                        end_line = LINES.Count - 1;
                    // Removing from the bottom up keeps the lower indices valid while the items
                    // shift; each removed line is echoed to the console.
                    for (int i2 = end_line; i2 >= start_line; --i2)
                    {
                        Console.WriteLine(LINES[i2]);
                        LINES.RemoveAt(i2);
                    }
                }
            }
            catch (Exception) { }
            Save();
        }

        /// <summary>
        /// Replaces an existing key line in place or adds a new one, and returns true in every
        /// case, including after an exception.
        /// </summary>
        bool set_hash(string sct, string ky, string value)
        {
            bool _in = false; // in the Section
            bool sectionFound = false;
            int insertionPoint = -1;

            try
            {
                for (int i = 0; i < LINES.Count; i++)
                {
                    string x = LINES[i];
                    if (x.StartsWith("["))
                    {
                        string[] Tmp = x.Split(new char[] { '[', ']' });

                        if (Tmp.Length == 3 && Tmp[1].ToLower() == sct.ToLower())
                        {
                            _in = true;
                            sectionFound = true;
                            insertionPoint = i;
                            continue;
                        }
                        // Any other header ends the section, so a key of the same name in another
                        // section is left alone.
                        _in = false;
                    }

                    if (_in)
                    {
                        string[] Tmp = x.Split(new char[] { '=' }, 2);

                        if (Tmp.Length == 2 && Tmp[0].ToLower() == ky.ToLower())
                        {
                            // The rewritten line uses the caller's spelling of the key, so its
                            // case in the file may change.
                            LINES[i] = String.Format("{0}={1}", ky, value);
                            return true;
                        }
                    }
                }

                // For lines "[Main]", "a=1" and a new key b=2 in main, the header is at index 0
                // and "b=2" goes in at index 1, ahead of "a=1"; a missing section is appended with
                // its key at the end of the file.
                if (!sectionFound)
                {
                    LINES.Add(String.Format("[{0}]", sct));
                    LINES.Add(String.Format("{0}={1}", ky, value));
                }
                else
                    LINES.Insert(insertionPoint + 1, ky + "=" + value);



            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// Each write saves the whole file at once, so a run of writes rewrites it once per call.
        /// </summary>
        public void WriteString(string section, string key, string value)
        {
            set_hash(section, key, value);
            Save();
        }

        public string ReadString(string section, string key, string _default)
        {
            return GetString(section, key, _default);
        }

        public string GetString(string section, string key, string _default)
        {
            return get_hash(section, key, _default);
        }

        public bool ReadBool(string section, string key, bool _default)
        {
            return GetBoolean(section, key, _default);
        }

        public bool GetBoolean(string section, string key, bool _default)
        {
            // The default goes in as "1" or "0", and the stored text must be an integer: any
            // nonzero number reads as true, while text such as "true" makes Convert.ToInt32 throw
            // FormatException. A null from get_hash converts to 0, which reads as false.
            return Convert.ToBoolean(Convert.ToInt32(get_hash(section, key, Convert.ToInt32(_default).ToString())));
        }

        public int ReadInteger(string section, string key, int _default)
        {
            // Follows the same integer rule as GetBoolean; a null result from get_hash gives 0
            // rather than the default.
            return Convert.ToInt32(get_hash(section, key, Convert.ToInt32(_default).ToString()));
        }

        public void WriteInteger(string section, string key, int value)
        {
            set_hash(section, key, value.ToString());
            Save();
        }

        public void WriteBool(string section, string key, bool value)
        {
            set_hash(section, key, Convert.ToInt32(value).ToString());
            Save();
        }

        /// <summary>
        /// Shorthands that read from the section named Settings.
        /// </summary>
        public bool Setting(string setting, bool _default) { return ReadBool("Settings", setting, _default); }
        public string Setting(string setting, string _default) { return ReadString("Settings", setting, _default); }
        public int Setting(string setting, int _default) { return ReadInteger("Settings", setting, _default); }

        public bool LoadSetting(string setting, object control)
        {
            // Passes an empty default, which the CheckBox and RadioButton branches turn into "0".
            return LoadSetting(setting, control, "Settings", string.Empty);
        }

        public bool LoadSetting(string setting, object control, string section, bool _default)
        {
            // A bool default becomes 1 or 0 and then its text, matching how booleans are stored.
            return LoadSetting(setting, control, section, Convert.ToInt32(_default));
        }

        public bool LoadSetting(string setting, object control, string section, int _default)
        {
            return LoadSetting(setting, control, section, _default.ToString());
        }

        public bool LoadSetting(string setting, object control, string _default)
        {
            return LoadSetting(setting, control, "Settings", _default);
        }

        public bool LoadSetting(string setting, object control, bool _default)
        {
            return LoadSetting(setting, control, "Settings", _default);
        }

        /// <summary>
        /// Chooses the read by the control's runtime type; every branch returns false, and an
        /// unsupported type is only reported on the console.
        /// </summary>
        public bool LoadSetting(string setting, object control, string section, string _default)
        {
            if (control is Form)
                ((Form)control).Text = ReadString(section, setting, _default);
            else if (control is ComboBox)
            {
                string tmp = ReadString(section, setting, _default);

                // A stored value that matches no item is still shown as the combo's text.
                if (!SelectComboText((ComboBox)control, tmp))
                    ((ComboBox)control).Text = tmp;
            }
            else if (control is TextBox)
                ((TextBox)control).Text = ReadString(section, setting, _default);
            else if (control is CheckBox)
            {
                if (_default == string.Empty)
                    _default = "0";

                ((CheckBox)control).Checked = ReadBool(section, setting, Convert.ToBoolean(Convert.ToInt32(_default)));
            }
            else if (control is RadioButton)
            {
                if (_default == string.Empty)
                    _default = "0";

                ((RadioButton)control).Checked = ReadBool(section, setting, Convert.ToBoolean(Convert.ToInt32(_default)));
            }
            else if (control is FontDialog)
            {
                // The font ignores _default: the name is stored under the setting key and defaults
                // to Microsoft Sans Serif, and the point size is stored under the key plus "Size"
                // and defaults to 7.
                string type = ReadString(section, setting, "Microsoft Sans Serif");
                int size = ReadInteger(section, setting + "Size", 7);

                ((FontDialog)control).Font = new Font(type, size);
            }
            else
                Console.WriteLine(String.Format("Unknown type: {0}", control.GetType()));
            return false;
        }

        public bool SaveSetting(string setting, object control)
        {
            return SaveSetting(setting, control, "Settings");
        }

        /// <summary>
        /// Mirrors LoadSetting branch for branch; because each write saves the file, a FontDialog
        /// saves it twice.
        /// </summary>
        public bool SaveSetting(string setting, object control, string section)
        {
            if (control is Form)
                WriteString(section, setting, ((Form)control).Text);
            else if (control is ComboBox)
                WriteString(section, setting, ((ComboBox)control).Text);
            else if (control is TextBox)
                WriteString(section, setting, ((TextBox)control).Text);
            else if (control is CheckBox)
                WriteBool(section, setting, ((CheckBox)control).Checked);
            else if (control is RadioButton)
                WriteBool(section, setting, ((RadioButton)control).Checked);
            else if (control is FontDialog)
            {
                WriteString(section, setting, ((FontDialog)control).Font.Name);
                // The cast drops the fraction, so an 8.25 point font is stored as 8.
                WriteInteger(section, setting + "Size", (int)((FontDialog)control).Font.Size);
            }
            else
                Console.WriteLine(String.Format("Unknown type: {0}", control.GetType()));
            return false;
        }

        static bool SelectComboText(ComboBox cbo, string search)
        {
            // The foreach casts each item to string, so an item of another type throws
            // InvalidCastException; matching ignores case and selects the first equal item.
            foreach (string line in cbo.Items)
                if (line.ToUpper() == search.ToUpper())
                {
                    cbo.SelectedItem = line;
                    return true;
                }
            return false;
        }
    }
}
