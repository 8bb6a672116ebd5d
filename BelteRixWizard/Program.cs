/*
 * Starts a configuration executable from the install folder recorded in the local-machine
 * registry, or from the current folder if that key is absent.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace BelteRixWizard
{
    class Program
    {
        private const string SOLRITRA_INSTALL_PATH = @"SOFTWARE\CALLABEX Corp.\SOLRITRA";

        static void Main(string[] args)
        {
            // Any failure, such as a missing value or failed launch, is swallowed silently.
            try
            {
                string directoryName = @".\";
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(SOLRITRA_INSTALL_PATH, false);
                if (rkey != null)
                {
                    directoryName = (string)rkey.GetValue("Installation Path");
                    // Adds a missing trailing backslash so the file name joins correctly, e.g.
                    // "C:\App" becomes "C:\App\".
                    if (directoryName[directoryName.Length - 1] != '\\')
                        directoryName += @"\";
                }
                Process.Start(directoryName + "solritra.legacy.troller.config.exe");
            }
            catch (Exception) { }
        }
    }
}
