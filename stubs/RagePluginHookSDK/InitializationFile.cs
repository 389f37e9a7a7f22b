// Stand-in for RAGE Plugin Hook's InitializationFile: an INI file, its path relative to the working folder,
// read and written through the ini-parser package.
using System;
using System.Globalization;
using System.IO;
using IniParser;
using IniParser.Model;

namespace Rage
{
    public class InitializationFile
    {
        private readonly string path;
        private readonly FileIniDataParser parser = new FileIniDataParser();

        public InitializationFile(string path)
        {
            this.path = path;
        }

        public void Create()
        {
            if (File.Exists(path)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, "");
        }

        // The default when the file, the key or a value of type T is not there.
        public T Read<T>(string section, string key, T defaultValue)
        {
            try
            {
                string value = parser.ReadFile(path)[section][key];
                return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public T ReadEnum<T>(string section, string key, T defaultValue) where T : struct
        {
            return Enum.TryParse(Read(section, key, ""), true, out T value) ? value : defaultValue;
        }

        public void Write(string section, string key, object value)
        {
            IniData data = File.Exists(path) ? parser.ReadFile(path) : new IniData();
            data.Sections.AddSection(section);
            data[section][key] = Convert.ToString(value, CultureInfo.InvariantCulture);
            parser.WriteFile(path, data);
        }
    }
}
