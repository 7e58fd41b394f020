/*
 * Prompt and error text are looked up through PrismProvider.LanguageManager, so it must be set
 * before calling. The answer must match the given password exactly, including case.
 */
using Cores.Dialogs;
using Cores.Ioc;

namespace UIs.Helpers
{
    /// <summary>
    /// 项目密码验证：输入框询问密码，与给定的密码相同时为 true；取消时为 false，密码错误时提示后为 false。
    /// </summary>
    public static class ValidatePwdHelper
    {
        public static bool Validate(string password)
        {
            var input = new InputDialog(PrismProvider.LanguageManager["请输入项目密码"], "", 30);
            if (input.ShowDialog() != true)
                return false;
            if (input.Answer == password)
                return true;
            PopupBox.Show(PrismProvider.LanguageManager["密码错误"], null, 1);
            return false;
        }
    }
}
