using System.IO;
using System.Xml.Linq;
using Cores.Enums;
using Cores.Events;
using Prism.Events;

namespace Cores.Languages
{
    public class LanguageManager : ILanguageManager
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private readonly IEventAggregator _ea;
        private Dictionary<string, string>? Resource { get; set; }
        /// <summary>
        /// The folder holding the language dictionaries (CN.xaml, TW.xaml, EN.xaml); Languages beside the program by default.
        /// </summary>
        public string? Uri { get; set; }

        public LanguageManager(IEventAggregator ea)
        {
            _ea = ea;
            Set(LanguageType.CN);
        }

        /// <summary>
        /// A missing key returns the key text itself, so an untranslated entry shows its key
        /// instead of throwing.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (Resource is not null && key is not null && Resource.TryGetValue(key, out var text))
                {
                    return text;
                }

                return key;
            }
        }

        /// <summary>
        /// 当前语言
        /// </summary>
        public LanguageType Current { get; private set; }
        public void Set(LanguageType language)
        {
            Uri ??= Path.Combine(AppContext.BaseDirectory, "Languages");

            var url = Path.Combine(Uri, $"{language}.xaml");

            // Each x:Key entry of the language's resource dictionary gives the text for that key.
            Resource = XDocument.Load(url).Root!.Elements()
                .Where(e => e.Attribute(Xaml + "Key") is not null)
                .ToDictionary(e => e.Attribute(Xaml + "Key")!.Value, e => e.Value);

            // Current changes only after loading succeeds, so a failed load keeps the previous
            // language.
            Current = language;
            _ea.GetEvent<SetLanguageEvent>().Publish();
        }
    }
}
