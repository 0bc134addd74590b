/*
 * Keeps a fixed table of the setup UI languages. Each entry pairs a numeric FObjLangCode, a
 * resource id for its display name and a CultureInfo whose LCID serves as the lookup code. Lookups
 * by LCID or by FObjLangCode return null when nothing matches. PrepareComboBox fills a combo box
 * from the table, and GetLanguageFromSelectedCombo reads the choice back as an LCID. ApplyCulture
 * and UseLanguageFromModel switch the current thread's cultures and the Resource culture to a
 * chosen language.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace JALVAVEL.Setup.UI
{
    static class UiLanguages
    {
        public const int DefaultTransformLanguage = 1033; // en-US

        private const int ComboItemWidth = 250;

        /// <summary>
        /// Read once, when the static fields are initialized. GetLanguageCode maps it through the
        /// table.
        /// </summary>
        private static readonly int DefaultSystemLanguage = NativeMethods.GetUserDefaultUILanguage();

        /// <summary>
        /// PrepareComboBox walks this array in order, so the entry order here is the order of the
        /// combo items.
        /// </summary>
        private static readonly Language[] Languages = {
                new Language
                {
                    FObjLangCode = 0,
                    FObjLangName = "English",
                    ResourceId = "Common_Language_EN",
                    CultureInfo = new CultureInfo("en-US")
                },
                new Language
                {
                    FObjLangCode = 2,
                    FObjLangName = "German",
                    ResourceId = "Common_Language_DE",
                    CultureInfo = new CultureInfo("de-DE")
                },
                new Language
                {
                    FObjLangCode = 3,
                    FObjLangName = "French",
                    ResourceId = "Common_Language_FR",
                    CultureInfo = new CultureInfo("fr-FR")
                },
                new Language
                {
                    FObjLangCode = 5,
                    FObjLangName = "Spanish",
                    ResourceId = "Common_Language_ES",
                    CultureInfo = new CultureInfo("es-ES")
                },
                new Language
                {
                    FObjLangCode = 6,
                    FObjLangName = "Italian",
                    ResourceId = "Common_Language_IT",
                    CultureInfo = new CultureInfo("it-IT")
                },
                new Language
                {
                    FObjLangCode = 15,
                    FObjLangName = "Polish",
                    ResourceId = "Common_Language_PL",
                    CultureInfo = new CultureInfo("pl-PL")
                },
                new Language
                {
                    FObjLangCode = 16,
                    FObjLangName = "Czech",
                    ResourceId = "Common_Language_CS",
                    CultureInfo = new CultureInfo("cs-CZ")
                },
                new Language
                {
                    FObjLangCode = 17,
                    FObjLangName = "Hungarian",
                    ResourceId = "Common_Language_HU",
                    CultureInfo = new CultureInfo("hu-HU")
                },
                new Language
                {
                    FObjLangCode = 26,
                    FObjLangName = "Japanese",
                    ResourceId = "Common_Language_JP",
                    CultureInfo = new CultureInfo("ja-JP")
                },
                new Language
                {
                    FObjLangCode = 27,
                    FObjLangName = "PortugueseBrazilian",
                    ResourceId = "Common_Language_BR",
                    CultureInfo = new CultureInfo("pt-BR")
                },
                new Language
                {
                    FObjLangCode = 43,
                    FObjLangName = "Serbian",
                    ResourceId = "Common_Language_SR",
                    CultureInfo = new CultureInfo("sr-SP")
                },
                new Language
                {
                    FObjLangCode = 63,
                    FObjLangName = "Korean",
                    ResourceId = "Common_Language_KO",
                    CultureInfo = new CultureInfo("ko-KR")
                },
                new Language
                {
                    FObjLangCode = 64,
                    FObjLangName = "ChineseSimplified",
                    ResourceId = "Common_Language_ZHS",
                    CultureInfo = new CultureInfo("zh-CN")
                }
        };

        public class Language
        {
            public int FObjLangCode;
            public string FObjLangName;
            public string ResourceId;
            public CultureInfo CultureInfo;
            /// <summary>
            /// Derived from the culture rather than stored, so GetByLocale and the combo selection
            /// compare against CultureInfo.LCID.
            /// </summary>
            public int LangCode { get { return CultureInfo.LCID; } }
        }

        /// <summary>
        /// SingleOrDefault returns null when no entry has that LCID. It would throw
        /// InvalidOperationException if two entries shared one.
        /// </summary>
        public static Language GetByLocale(int locale)
        {
            return Languages.SingleOrDefault(x => x.LangCode == locale);
        }

        public static Language GetByFObjLangCode(int code)
        {
            return Languages.SingleOrDefault(x => x.FObjLangCode == code);
        }

        /// <summary>
        /// The items are rebuilt from scratch on each call, and each one is tagged with its
        /// Language so the choice can be read back. ResourceManager.GetString, called without a
        /// culture, looks up the display text in the thread's current UI culture.
        /// </summary>
        public static void PrepareComboBox(ComboBox combo, int selectedLanguage)
        {
            combo.Items.Clear();
            foreach (var l in Languages)
            {
                combo.MinWidth = ComboItemWidth;
                combo.Items.Add(
                    new ComboBoxItem
                    {
                        Content = Resource.ResourceManager.GetString(l.ResourceId),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Width = ComboItemWidth,
                        Tag = l
                    });
            }

            // If no entry's LCID equals selectedLanguage, SelectedItem stays unset after Clear and
            // no earlier choice is restored.
            var foundItem = combo.Items.Cast<ComboBoxItem>().SingleOrDefault(x => ((Language)(x.Tag)).LangCode == selectedLanguage);

            if (foundItem != null)
                combo.SelectedItem = foundItem;
        }

        public static void ApplyCulture(int productLanguage)
        {
            // An unknown code is logged, and every culture setting is left unchanged.
            var language = GetByLocale(productLanguage);
            if (language == null)
            {
                Log.Write(LogLevel.Error, "*** ERROR: Invalid command line paramater Language=" + productLanguage);
                return;
            }

            Thread.CurrentThread.CurrentCulture = language.CultureInfo;
            Thread.CurrentThread.CurrentUICulture = language.CultureInfo;
            Resource.Culture = language.CultureInfo;
        }

        public static int GetLanguageFromSelectedCombo(ComboBox combo)
        {
            // Gives 0 when nothing is selected.
            if (combo.SelectedItem == null)
                return 0;
            Language lang = (Language)((ComboBoxItem)combo.SelectedItem).Tag;
            return lang.LangCode;
        }

        public static int GetLanguageCode()
        {
            // If the user's default UI language has an entry here, its LCID is returned; otherwise
            // the result is 1033.
            return GetByLocale(DefaultSystemLanguage)?.LangCode ?? DefaultTransformLanguage;
        }

        public static bool UseLanguageFromModel(Model model)
        {
            // Returns false for an unknown language, after logging it. It also returns false when
            // Resource.Culture already equals the chosen culture: two calls with the same
            // ProductLanguage give true and then false if the first call changed the culture.
            var language = GetByLocale(model.ProductLanguage);
            if (language == null)
            {
                const string ErrorReason = "Invalid command line.";
                model.Log(LogLevel.Error, $"*** ERROR: {ErrorReason} /Language={model.ProductLanguage}");
                return false;
            }

            Thread.CurrentThread.CurrentCulture = language.CultureInfo;
            Thread.CurrentThread.CurrentUICulture = language.CultureInfo;
            // Measured before the assignment on the next line, and a null Resource culture counts
            // as a change.
            bool resourceChanged = (Resource.Culture == null) || (!Resource.Culture.Equals(Thread.CurrentThread.CurrentCulture));
            Resource.Culture = Thread.CurrentThread.CurrentCulture;
            return resourceChanged;
        }
    }
}
