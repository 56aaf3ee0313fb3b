/*
 * Two file-name helpers built on the platform's set of invalid file-name characters: one replaces
 * each such character with an underscore, and the other reports whether any is present.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    public static class Funkcje
    {
        public static string CzyscDlaNazwyPliku(string filename)
        {
            // Splitting on every invalid character and joining with "_" turns "a/b" into "a_b".
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }
        public static bool ZawieraNiepoprawneZnakiPliku(string nazwaPliku)
        {
            char[] illegalChars = System.IO.Path.GetInvalidFileNameChars();
            if (nazwaPliku.Any(x => illegalChars.Contains(x)))
            {
                return true;
            }
            return false;
        }
    }
}
