/*
 * Reads, writes and removes string values under registry subkeys, returning null or an error
 * message instead of throwing; SetRun and CancelRun apply this to the current user's Run key,
 * which lists programs started at logon.
 */
using Microsoft.Win32;
using System;

namespace MesKeeper
{
    class RegHelper
    {
        public const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static RegistryKey CurrentUser { get { return Registry.CurrentUser; } }

        public static RegistryKey LocalMachine { get { return Registry.LocalMachine; } }

        public static string Get(RegistryKey root, string key, string name)
        {
            try
            {
                // A missing subkey leaves table null, and the resulting exception is swallowed
                // below, so Get returns null.
                using var table = root.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree);
                var names = table.GetValueNames();
                if (names.Contains(name))
                {
                    // A value stored as a non-string kind yields null through the as cast.
                    return table.GetValue(name, null) as string;
                }
            }
            catch
            {
            }
            return null;
        }

        public static string Set(RegistryKey root, string key, string name, string value)
        {
            try
            {
                using var table = root.OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree);
                var names = table.GetSubKeyNames();
                if (value.IsEmpty())
                {
                    // Passing true makes deleting a missing value throw, so its message becomes
                    // the result.
                    table.DeleteValue(name, true);
                }
                else
                {
                    table.SetValue(name, value, RegistryValueKind.String);
                }
                // Null means success; any failure returns the exception message instead.
                return null;
            }
            catch (Exception error)
            {
                return error.Message;
            }
        }

        public static void SetRun(string name, string command)
        {
            var current = Get(RegHelper.CurrentUser, Run, name);
            // An existing entry is left as it is, even if it holds a different command.
            if (current.IsEmpty())
            {
                Set(RegHelper.CurrentUser, Run, name, command);
            }
        }

        public static void CancelRun(string name)
        {
            // The returned error message is ignored here.
            Set(RegHelper.CurrentUser, Run, name, null);
        }
    }
}
