using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;

namespace ViewModels.Handlers
{
    /// <summary>
    /// The translations of the user's language, loaded with the context.
    /// </summary>
    public class StaticTranslations
    {
        private const string Marker = "|#DM#|";
        private Dictionary<string, string> _translations = new Dictionary<string, string>();

        public static StaticTranslations Instance { get; } = new StaticTranslations();

        public void Load(IEnumerable<TranslationLine> lines)
        {
            _translations = lines.GroupBy(l => l.Key).ToDictionary(g => g.Key, g => g.Last().Text);
        }

        /// <summary>
        /// The translation of text, or text itself when there is none. In a text with markers,
        /// each segment between two markers is translated on its own and the markers dropped, so
        /// "|#DM#|Redial|#DM#| 123" becomes the translation of "Redial" followed by " 123".
        /// </summary>
        public string Translate(string text)
        {
            if (text == null) return null;
            if (!text.Contains(Marker)) return TranslateOne(text);

            var parts = text.Split(new[] { Marker }, System.StringSplitOptions.None);
            return string.Concat(parts.Select((part, i) => i % 2 == 1 ? TranslateOne(part) : part));
        }

        private string TranslateOne(string text)
        {
            return _translations.TryGetValue(text, out string translation) ? translation : text;
        }
    }
}
