using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace DWC_Install_Helper
{
    class Program
    {
        // Name of your application or the specific item to check

        const string AppName = "DisplayWidget Center";
        // URL to the latest version of the file to download
        const string InstallerUrl = "https://downloads.example/pub/Monitors/App/DisplayWidgetCenter/DisplayWidgetCenterDownloader.exe";
        // Name of the downloaded installer file
        const string InstallerFileName = "DisplayWidgetCenterDownloader.exe";
        // Name of the uniquely named folder where the installer file will be downloaded
        const string InstallerFolderName = "DisplayWidgetCenterInstaller";
        // Name of the authority expected to have issued the installer's signing certificate
        const string ExpectedIssuer = "DigiCert";

        static void Main(string[] args)
        {
            // The folder name is fixed, so every run reuses the same path under the user's temp
            // folder.
            string installerFolderPath = Path.Combine(Path.GetTempPath(), InstallerFolderName);
            string installerFilePath = Path.Combine(installerFolderPath, InstallerFileName);

            try
            {
                if (IsAppInstalled(AppName))
                {
                    Console.WriteLine(AppName + " is already installed.");
                    return;
                }

                // Download the new version of the file
                Directory.CreateDirectory(installerFolderPath);
                // The first argument, when given, replaces the default URL. Short-circuit order
                // means verification runs only after a successful download, and the installer runs
                // only when both return true.
                if (DownloadInstaller(args.Length > 0 ? args[0] : InstallerUrl, installerFilePath) && VerifyFileSignature(installerFilePath, ExpectedIssuer))
                {
                    RunInstaller(installerFilePath);
                }
            }
            catch (Exception ex)
            {
                // Only registry and folder errors reach here; download and verification errors are
                // printed inside their own methods.
                Console.WriteLine("Error: " + ex.Message);
            }
        }

        // check to see if app is already installed
        private static bool IsAppInstalled(string appName)
        {
            // Path in the Windows registry where installed apps are listed
            string registryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

            // Opening the registry key with explicit check
            using (Microsoft.Win32.RegistryKey uninstallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath))
            {
                // If the key exists, proceed to check each subkey
                if (uninstallKey != null)
                {
                    // Only the machine-wide uninstall list is searched, so per-user installs are
                    // not found.
                    foreach (string subkeyName in uninstallKey.GetSubKeyNames())
                    {
                        using (Microsoft.Win32.RegistryKey subkey = uninstallKey.OpenSubKey(subkeyName))
                        {
                            // Retrieve the DisplayName for comparison
                            var displayName = subkey.GetValue("DisplayName") as string;

                            // Check if the DisplayName matches the application name
                            if (displayName == appName)
                            {
                                // The first DisplayName that matches exactly, including case, ends
                                // the search.
                                return true; // App is found and is installed
                            }
                        }
                    }
                }
            }

            return false; // App is not found or not installed
        }


        // Download the installer from the URL to the specified path
        private static bool DownloadInstaller(string url, string path)
        {
            try
            {
                // Check if the file already exists, if so, delete it to ensure a fresh download
                if (File.Exists(path))
                {
                    // This ensures the file checked and run is the one just fetched, not one left
                    // by an earlier run.
                    File.Delete(path);
                }

                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, path);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error downloading installer: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Any exception, including a file with no signature, yields false. The issuer is matched
        /// as a substring of the full issuer name, so any issuer name containing the text passes.
        /// </summary>
        private static bool VerifyFileSignature(string filePath, string expectedIssuer)
        {
            try
            {
                // Load the certificate from the file
                X509Certificate2 certificate = new X509Certificate2(filePath);

                // Verify the certificate
                if (certificate.Verify())
                {
                    // Check if the issuer matches the expected one
                    return certificate.Issuer.Contains(expectedIssuer);
                }
                Console.WriteLine("Certificate is not valid.");
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error verifying signature: {ex.Message}");
                return false;
            }
        }

        // Run the downloaded installer
        private static void RunInstaller(string path)
        {
            // This does not wait for the installer, so the program ends right after starting it.
            Process.Start(path);
        }

    }
}
