using System.Windows;
using Prirelin.Wpf.Barcodes.Assets.Enums;
using Prirelin.Wpf.Barcodes.Assets.Helpers;

namespace Prirelin.Wpf.Barcodes.Assets.Languages
{
    public class LanguageManager : ILanguageManager
    {
        private ResourceDictionary? Resource { get; set; }
        public string? Uri { get; set; }

        public LanguageManager()
        {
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
                if (Resource is not null && Resource.Contains(key))
                {
                    return Resource[key].ToString();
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
            Assert.NotNull(language, nameof(Set));

            // This is computed once from the first merged dictionary's source, cut at the last
            // slash, e.g. "Languages/CN.xaml" becomes "Languages". A source without a slash makes
            // Remove throw.
            Uri ??= Application.Current.Resources.MergedDictionaries[0].Source.OriginalString.Remove( Application.Current.Resources.MergedDictionaries[0].Source.OriginalString.LastIndexOf("/"));

            var url = $"{this.Uri}/{language}.xaml";

            Resource = (ResourceDictionary) Application.LoadComponent(new System.Uri(url,System.UriKind.RelativeOrAbsolute));

            // Slot 0 must always hold the language dictionary. Swapping only that slot keeps the
            // other merged dictionaries in their order.
            Application.Current.Resources.MergedDictionaries.RemoveAt(0);
            Application.Current.Resources.MergedDictionaries.Insert(0,Resource);
            // Current changes only after loading succeeds, so a failed load keeps the previous
            // language.
            if (Current != language)
            {
                Current = language;
            }
        }
    }
}
