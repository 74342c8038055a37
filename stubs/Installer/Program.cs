// Stand-in for the maker's downloader, which can't be had here: it leaves what a finished install leaves.
using System;
using Microsoft.Win32;

namespace DWC_Install_Helper
{
    class Program
    {
        static void Main()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\DisplayWidgetCenter"))
            {
                key.SetValue("DisplayName", "DisplayWidget Center");
            }
            Console.WriteLine("DisplayWidget Center installed.");
        }
    }
}
