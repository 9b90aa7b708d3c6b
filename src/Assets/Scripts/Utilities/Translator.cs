using System.Collections.Generic;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Texts in the settings' language, English or Russian. A key the table lacks comes back as
    /// itself.
    /// </summary>
    public static class Translator
    {
        // Key, then its English and Russian texts. The link buttons' texts are their addresses.
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            { "Local", new[] { "Local", "Локальные" } },
            { "Friends", new[] { "Friends", "Друзья" } },
            { "World", new[] { "World", "Мировые" } },
            { "Average", new[] { "Average", "Обычный" } },
            { "OnTime", new[] { "On time", "На время" } },
            { "Setting0", new[] { "World 1", "Мир 1" } },
            { "Setting1", new[] { "World 2", "Мир 2" } },
            { "Setting2", new[] { "World 3", "Мир 3" } },
            { "Setting3", new[] { "World 4", "Мир 4" } },
            { "Setting4", new[] { "World 5", "Мир 5" } },
            { "LevelBanner", new[] { "Level", "Уровень" } },
            { "WebSite", new[] { "https://example.com/", "https://example.com/ru/" } },
            { "Feedback", new[] { "mailto:feedback@example.com", "mailto:feedback@example.com" } }
        };

        public static string GetString(string key)
        {
            string[] texts;
            if (!Texts.TryGetValue(key, out texts))
                return key;
            return SaveManager.CurrentManager.GetSettings().Language == SystemLanguage.Russian.ToString() ? texts[1] : texts[0];
        }
    }
}
