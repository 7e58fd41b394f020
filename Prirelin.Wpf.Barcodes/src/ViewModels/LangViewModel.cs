/*
 * Lets the user pick a language in a dialog. Once the view has loaded, its CN and US radio buttons
 * apply a language the moment either one is checked, and SetLangCommand only closes the dialog
 * with OK.
 */
using Cores.Enums;
using Prirelin.Wpf.Barcodes.Assets.Helpers;
using Cores.Ioc;
using Prirelin.Wpf.Barcodes.Views;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Windows.Controls;
using System.Windows.Input;

namespace Prirelin.Wpf.Barcodes.ViewModels
{
    public class LangViewModel : DialogViewModelBase
    {
        public ICommand SetLangCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    CloseDialog(ButtonResult.OK, null);
                });
            }
        }

        public ICommand LoadedEventCommand
        {
            get
            {
                return new DelegateCommand<LangView>((view) =>
                {
                    // The view instance arrives as the command parameter, so this command must be
                    // bound with the LangView itself passed in.
                    view.CN.Checked += LanguageButton_Checked;
                    view.US.Checked += LanguageButton_Checked;
                });
            }
        }

        private void LanguageButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Senders that are not RadioButtons are ignored, and the button's Name, not its
            // content, picks the language; US maps to LanguageType.EN.
            if (sender is RadioButton btn)
            {
                switch (btn.Name)
                {
                    case "CN":
                        PrismProvider.LanguageManager.Set(LanguageType.CN);
                        break;

                    case "US":
                        PrismProvider.LanguageManager.Set(LanguageType.EN);
                        break;

                    default:
                        // 默认简体
                        PrismProvider.LanguageManager.Set(LanguageType.CN);
                        break;
                }
            }
        }
    }
}
