/*
 * Drives the language dialog. On load it reads the saved language from a JSON file in the
 * application folder, hooks the view's CN and US buttons, and checks the saved one. Checking a
 * button switches the language manager at once and writes the choice back, so the OK command only
 * closes the dialog.
 */
using Cores.Enums;
using Cores.Helpers;
using Cores.Ioc;
using Cores.Languages;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application.Main.Views;

namespace Application.Main.ViewModels
{
    public class LangViewModel : DialogViewModelBase
    {
        /// <summary>
        /// 语言设置命令
        /// </summary>
        public ICommand SetLangCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    CloseDialog(ButtonResult.OK);
                });
            }
        }
        /// <summary>
        /// The path is built from AppContext.BaseDirectory, so the file is read and written next to
        /// the application whatever the working directory.
        /// </summary>
        private string _languageConfigPath = Path.Combine(AppContext.BaseDirectory, "Languages/Language.json");

        /// <summary>
        /// 加载回调，为了获取到改view实例，
        /// 然后操作其希望的ToggleButton类型的CN，US属性,否则不方便获取view实例
        /// 本来打开窗口的时候自动获取ToggleButton类型的CN，US就行的，
        /// 但是没去了解其他版本，用有么方法，于是自己再设计个从新实现
        /// </summary>
        public ICommand LoadedEventCommand
        {
            get
            {
                // The view instance arrives as the command parameter, which is how this view model
                // reaches the view's buttons.
                return new DelegateCommand<LangView>(view =>
                {
                    //读取语言设置
                    var langConfig = JsonHelper.Load<LanaguageConfig>(_languageConfigPath);

                    //字符转枚举
                    LanguageType savedLanguage = Enum.TryParse(typeof(LanguageType), langConfig.Lanaguage.ToString(), out object lang) ? (LanguageType)lang : LanguageType.CN;
                    //设置选中的options
                    view.CN.Checked += LanguageButton_Checked;
                    // The handlers are attached before IsChecked is set, so checking below fires
                    // LanguageButton_Checked, which reapplies the saved language and rewrites the
                    // file.
                    view.US.Checked += LanguageButton_Checked;

                    // Enum.TryParse accepts any integer text, so a stored number that names no
                    // LanguageType member leaves both buttons unchecked.
                    if (savedLanguage == LanguageType.CN) view.CN.IsChecked = true;
                    if (savedLanguage == LanguageType.EN) view.US.IsChecked = true;
                });
            }
        }

        /// <summary>
        /// 选择了语言
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LanguageButton_Checked(object sender, RoutedEventArgs e)
        {
            // Only RadioButton senders are handled; the button's name picks the language, and any
            // name other than CN, TW or US falls back to CN.
            if (sender is System.Windows.Controls.RadioButton radioButton)  //值是中文还是英文
            {
                switch (radioButton.Name)
                {
                    case "CN":
                        PrismProvider.LanguageManager.Set(LanguageType.CN);
                        break;
                    case "TW":
                        PrismProvider.LanguageManager.Set(LanguageType.TW);
                        break;
                    case "US":
                        PrismProvider.LanguageManager.Set(LanguageType.EN);
                        break;
                    default:
                        PrismProvider.LanguageManager.Set(LanguageType.CN);
                        break;
                }
                // Saved, so the dialog opens on this choice next time instead of setting the file's again.
                JsonHelper.Save(new LanaguageConfig { Lanaguage = (int)PrismProvider.LanguageManager.Current }, _languageConfigPath);
            }
        }
    }
}
