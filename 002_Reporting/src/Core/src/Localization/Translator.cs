using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Lanvevo.AntiMalware.Core.Localization
{
    public interface ITranslator
    {
        string Translate(string key);
    }

    /// <summary>
    /// Reads the language file of the current UI culture, "&lt;two-letter language&gt;.json" in the
    /// given folder, a JSON object of keys and their texts. A key with no text shows as itself.
    /// </summary>
    public class Translator : ITranslator
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public Translator(string languageFilesDir)
        {
            var filePath = Path.Combine(languageFilesDir, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + ".json");
            if (File.Exists(filePath))
            {
                texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath));
            }
        }

        public string Translate(string key)
        {
            return texts.TryGetValue(key, out var text) ? text : key;
        }
    }
}
