using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace DWC_Install_Helper.Tests;

// Runs the built program with mono, each test in a scratch folder of its own, against a file served on 127.0.0.1.
public class ProgramTests
{
    // Name of the stand-in downloader, as it is served and downloaded
    const string Exe = "DisplayWidgetCenterDownloader.exe";
    static readonly string Root = Path.GetFullPath(AppContext.BaseDirectory + "../../../..");
    readonly string home = Directory.CreateTempSubdirectory().FullName;
    int requests;

    bool Installed => Directory.Exists(home + "/registry/LocalMachine/software/microsoft/windows/currentversion/uninstall/displaywidgetcenter");

    // Signs the stand-in with stubs/sign.sh, its CA trusted under the "config" folder
    string Sign(string issuer = "DigiCert")
    {
        Run("bash", $"{Root}/stubs/sign.sh {home}/{issuer} {issuer}", "config");
        return $"{home}/{issuer}/{Exe}";
    }

    // Runs the program on a URL that serves the file, or answers 404 when there is none
    string Install(string file, string config = "config")
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
        free.Stop();
        var server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        Task.Run(() =>
        {
            var response = server.GetContext().Response;
            requests++;
            if (file == null) response.StatusCode = 404;
            else response.OutputStream.Write(File.ReadAllBytes(file));
            response.Close();
        });
        try { return Run("mono", $"{Root}/src/bin/Debug/net48/DWC_Install_Helper.exe {url}{Exe}", config); }
        finally { server.Stop(); }
    }

    // The output is read to its end, so the installer, which writes to it too, has finished
    string Run(string command, string arguments, string config)
    {
        var info = new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true };
        info.Environment["TMPDIR"] = home;
        info.Environment["MONO_REGISTRY_PATH"] = home + "/registry";
        info.Environment["XDG_CONFIG_HOME"] = $"{home}/{config}";
        using var process = Process.Start(info);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    [Fact]
    public void DownloadsTheSignedInstallerIntoTheTempFolderAndRunsIt()
    {
        Assert.Equal("DisplayWidget Center installed.\n", Install(Sign()));
        Assert.True(File.Exists($"{home}/DisplayWidgetCenterInstaller/{Exe}"));
        Assert.True(Installed);
    }

    [Fact]
    public void StopsWhenTheAppIsAlreadyInstalled()
    {
        Install(Sign());
        Assert.Equal("DisplayWidget Center is already installed.\n", Install(null));
        Assert.Equal(1, requests);
    }

    [Fact]
    public void RunsNothingWhenTheDownloadFails()
    {
        Assert.StartsWith("Error downloading installer: ", Install(null));
        Assert.False(Installed);
    }

    [Fact]
    public void RunsNoInstallerWhoseSignatureFails()
    {
        Assert.Contains("Error verifying signature", Install($"{Root}/stubs/Installer/bin/Debug/net48/{Exe}"));
        Assert.Equal("Certificate is not valid.\n", Install(Sign(), "untrusted"));
        Assert.Equal("", Install(Sign("Other")));
        Assert.False(Installed);
    }

    [Fact]
    public void PrintsAnyOtherFailure()
    {
        File.WriteAllText(home + "/DisplayWidgetCenterInstaller", "");
        Assert.StartsWith("Error: ", Install(null));
    }
}
