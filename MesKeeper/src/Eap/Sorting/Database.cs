/*
 * Opens the SQLite file under the application's data folder, creating the folder and the file when
 * they are missing. On the first path lookup in the process it also brings the ProcessLog table
 * structure up to date.
 */
using System.IO;
using Apewer;
using Apewer.Source;

namespace MesKeeper.Eap.Sorting
{
    public sealed class Database : Sqlite
    {
        private const string FileName = "eap-sorting.db";

        private static bool IsFirstLoad = true;

        private static string GetPath()
        {
            var folderPath = StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "data");
            if (!StorageUtility.AssureDirectory(folderPath)) throw new DirectoryNotFoundException("EapSorting 无法创建 data 目录。");
            var filePath = StorageUtility.CombinePath(folderPath, FileName);
            if (!StorageUtility.FileExists(filePath))
            {
                if (!StorageUtility.CreateFile(filePath)) throw new FileNotFoundException("EapSorting 无法创建 eap-sorting.db 文件。");
            }

            // 修正数据库结构。
            if (IsFirstLoad)
            {
                using (var db = new Sqlite(filePath)) db.Initialize<ProcessLog>();
            }
            // Cleared after the first lookup, so every later Database construction in the process
            // skips the structure step.
            IsFirstLoad = false;

            return filePath;
        }

        public Database() : base(GetPath()) { }

        public Database(bool throwAdoException) : base(GetPath())
        {
            this.ThrowAdoException = throwAdoException;
        }
    }
}
