using Apewer;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace MesKeeper.PrintDog
{
    class PrintMethods
    {
        public static string PrintCode(string templateName, string code)
        {
            try
            {
                var bartenderDirPath = "c:\\LabelPrint";
                var btwFileName = templateName + ".BTW";
                if (!StorageUtility.AssureDirectory(bartenderDirPath))
                {
                    Logger.Write("PrintDog", "目录 " + bartenderDirPath + " 不存在，且无法创建。");
                }
                var btwFilePath = bartenderDirPath + "\\" + btwFileName;
                if (!IsInsideDirectory(bartenderDirPath, templateName, btwFilePath) || !System.IO.File.Exists(btwFilePath))
                {
                    return "未找到模版 [ " + templateName + " ]，请配置本地模板";
                }

                var encoding = Encoding.Default;
                var codeTxtPath = bartenderDirPath + "\\CellNumber.txt";
                var codeBytes = code.Bytes(encoding);
                try
                {
                    System.IO.File.WriteAllBytes(codeTxtPath, codeBytes);
                    Thread.Sleep(300);
                }
                catch (Exception error)
                {
                    return "保存条码文件失败：" + error.Message;
                }

                var codeText = StorageUtility.ReadFile(codeTxtPath).Text(encoding);
                if (codeText.IsEmpty() || codeText != code)
                {
                    return "保存条码文件失败。";
                }

                var command = "bartend";
                var argument = @"/F=""C:\Labelprint\" + templateName + @""" /D=""C:\Labelprint\CellNumber.txt"" /P /x";
                Process.Start(command, argument);
                return null;
            }
            catch (Exception e)
            {
                Logger.Write("PrintDog", e);
                return e.Message;
            }
        }

        private static bool IsInsideDirectory(string dirPath, string name, string filePath)
        {
            if (name.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0) return false;
            var baseFullPath = System.IO.Path.GetFullPath(dirPath).TrimEnd('\\') + "\\";
            var fileFullPath = System.IO.Path.GetFullPath(filePath);
            return fileFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
