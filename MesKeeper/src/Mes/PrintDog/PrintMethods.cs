/*
 * Prints one barcode through a BarTender template kept in a LabelPrint folder on the system drive.
 * The code is written to a fixed CellNumber.txt in that folder, read back and compared, then
 * bartend is started with the template and that file and awaited; the method is synchronized so
 * callers take turns on the shared file. It returns null on success and an error text otherwise,
 * including for any exception.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;
using Apewer;

namespace MesKeeper.Mes.PrintDog
{
    internal class PrintMethods
    {
        /// <summary>
        /// 打印条码。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static string PrintCode(string templateName, string code)
        {
            try
            {
                // Example: with SystemDrive C: the folder is C:\LabelPrint and template A is
                // looked up as C:\LabelPrint\A.BTW.
                var folderPath = Environment.GetEnvironmentVariable("SystemDrive") + "\\LabelPrint";
                var fileName = templateName + ".BTW";
                if (!StorageUtility.AssureDirectory(folderPath))
                {
                    // A folder that cannot be created is only logged; the template check that
                    // follows then reports the template as not found.
                    Logger.Write("PrintDog", "目录 " + folderPath + " 不存在，且无法创建。");
                }
                if (!IsInsideDirectory(folderPath, templateName, folderPath + "\\" + fileName) || !File.Exists(folderPath + "\\" + fileName))
                {
                    return "未找到模版 [ " + templateName + " ]，请配置本地模板";
                }

                var encoding = Encoding.Default;

                var codeFilePath = folderPath + "\\CellNumber.txt";
                var codeBuffer = TextUtility.Bytes(code, encoding);
                try
                {
                    File.WriteAllBytes(codeFilePath, codeBuffer);
                    System.Threading.Thread.Sleep(300);
                }
                catch (Exception ex)
                {
                    return "保存条码文件失败：" + ex.Message;
                }

                var checkCode = TextUtility.Text(StorageUtility.ReadFile(codeFilePath, false), encoding);
                // The read-back must match the code exactly, so text the encoding cannot represent
                // fails here instead of printing wrongly.
                if (checkCode.IsEmpty() || checkCode != code)
                {
                    return "保存条码文件失败。";
                }

                string exe = "bartend";
                string args = "/F=\"" + folderPath + "\\" + templateName + "\" /D=\"" + codeFilePath + "\" /P /x";
                // The process is awaited, so the next call does not rewrite CellNumber.txt while
                // bartend is still reading it.
                Process.Start(exe, args).WaitForExit();
                return null;
            }
            catch (Exception ex)
            {
                Logger.Write("PrintDog", ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// The template name goes into the path, so a name that leads out of the folder counts as
        /// not found.
        /// </summary>
        private static bool IsInsideDirectory(string dirPath, string name, string filePath)
        {
            // Names with invalid path characters are rejected first, since GetFullPath can throw
            // on them.
            if (name.IndexOfAny(Path.GetInvalidPathChars()) >= 0) return false;
            var baseFullPath = Path.GetFullPath(dirPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fileFullPath = Path.GetFullPath(filePath);
            return fileFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
