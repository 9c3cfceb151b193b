namespace RendaDex.Media.Localization
{
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;
    using Queue.Helper;

    /// <summary>
    /// Texts of the current language, one JSON file per language under Language/ in the program's
    /// folder (&lt;code&gt;.json, its display name under "languageName").
    /// </summary>
    public static class LocalizationManager
    {
        private const string NameKey = "languageName";
        private static string language = "zh-CN";
        private static Dictionary<string, string> texts;

        private static string Folder
        {
            get { return Path.Combine(FileHelper.AssemblyFolder, "Language"); }
        }

        /// <summary>
        /// The code of the current language; setting it loads that language's texts.
        /// </summary>
        public static string Language
        {
            get { return language; }
            set
            {
                texts = Load(value);
                language = value;
            }
        }

        /// <summary>
        /// "code|display name" of every language file.
        /// </summary>
        public static List<string> Languages
        {
            get
            {
                List<string> list = new List<string>();
                foreach (string file in Directory.GetFiles(Folder, "*.json"))
                {
                    string code = Path.GetFileNameWithoutExtension(file);
                    string name;
                    list.Add(code + "|" + (Load(code).TryGetValue(NameKey, out name) ? name : code));
                }
                list.Sort();
                return list;
            }
        }

        /// <summary>
        /// The text of the key in the current language, or the key itself where there is none.
        /// </summary>
        public static string Get(string key)
        {
            if (texts == null) texts = Load(language);
            string text;
            return texts.TryGetValue(key, out text) ? text : key;
        }

        private static Dictionary<string, string> Load(string code)
        {
            string file = Path.Combine(Folder, code + ".json");
            if (!File.Exists(file)) return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file));
        }
    }
}
