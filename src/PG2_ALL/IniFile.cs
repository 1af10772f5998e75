/*
 * Reads and writes INI values with IniParser's FileIniDataParser. Every call reloads the whole
 * file, so nothing is cached, and each write saves the full data back. Typed reads parse the text
 * from ReadString and return the caller's default when the key is absent or the text does not
 * parse.
 */
using System;
using System.Globalization;
using System.IO;
using IniParser;
using IniParser.Model;

namespace ObvoRo.Others
{
    /// <summary>
    /// INI檔讀寫，檔案或Key不存在時讀出預設值，寫入時建立檔案或Key
    /// </summary>
    public class IniFile
    {
        private string FileName;
        private FileIniDataParser Parser = new FileIniDataParser();

        public IniFile(string FileName)
        {
            this.FileName = FileName;
        }

        private IniData Load()
        {
            return File.Exists(FileName) ? Parser.ReadFile(FileName) : new IniData();
        }

        public string ReadString(string Section, string Key, string Default)
        {
            return Load()[Section][Key] ?? Default;
        }

        public Int32 ReadInt(string Section, string Key, Int32 Default)
        {
            Int32 value;
            return Int32.TryParse(ReadString(Section, Key, ""), out value) ? value : Default;
        }

        public bool ReadBool(string Section, string Key, bool Default)
        {
            bool value;
            // Convert.ToString writes true as True, which bool.TryParse reads back. Text such as 1
            // or yes falls back to Default.
            return bool.TryParse(ReadString(Section, Key, ""), out value) ? value : Default;
        }

        public float ReadFloat(string Section, string Key, float Default)
        {
            float value;
            // Invariant culture here and in WriteValue means 1.5 is written and read back as 1.5,
            // whatever the machine's culture.
            return float.TryParse(ReadString(Section, Key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : Default;
        }

        public void WriteValue(string Section, string Key, object Value)
        {
            IniData data = Load();
            data[Section][Key] = Convert.ToString(Value, CultureInfo.InvariantCulture);
            Parser.WriteFile(FileName, data);
        }
    }
}
