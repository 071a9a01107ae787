/*
 * Drives the launcher scene through a Host against a local HTTP server. Serve starts python's
 * http.server on a free loopback port, sets URL_REWRITE so the launcher's fixed base address leads
 * to that port, and then polls until the port accepts connections. Tests click through Host.Do and
 * wait on the texts Host.Show reports and on the captured log. Dispose kills any running server
 * and clears URL_REWRITE, including the value the silent-server test sets by hand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>
/// The launcher (scene 0) as a user starts it, against the update server's stand-in: a folder served
/// by python's static file server, which URL_REWRITE puts in place of the launcher's fixed addresses.
/// </summary>
public class LauncherTests : IDisposable
{
    /// <summary>
    /// Null until Serve runs; the tests without a server leave it null, which Dispose checks.
    /// </summary>
    private Process server;

    public void Dispose()
    {
        if (server != null && !server.HasExited)
        {
            server.Kill();
        }
        Environment.SetEnvironmentVariable("URL_REWRITE", null);
    }

    /// <summary>
    /// Binding port 0 lets the OS pick a free port, which is read and then released; it is free at
    /// return but not reserved for the server.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Serves the folder (laid out as the update server: BikeFitting/Patch/...) and points the
    /// launcher's addresses at it.
    /// </summary>
    private void Serve(string folder)
    {
        int port = FreePort();
        server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory {folder}") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
        // The value pairs the launcher's address prefix with the local server's address, separated
        // by a space.
        Environment.SetEnvironmentVariable("URL_REWRITE", "https://api.vendor.example http://127.0.0.1:" + port);
        // Polls up to 50 times at 100 ms, about 5 seconds. If the server never accepts, the loop
        // ends without an error and the test fails later at its waits.
        for (int i = 0; i < 50; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return;
            }
            catch (SocketException)
            {
                System.Threading.Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// A server folder whose version info lists version 1.2.0 and one file.
    /// </summary>
    private static string NewerVersionFolder()
    {
        // A fresh GUID-named folder under the temp path, so tests never write into one another's
        // server files.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        string patch = Path.Combine(folder, "BikeFitting", "Patch");
        Directory.CreateDirectory(Path.Combine(patch, "Files"));
        File.WriteAllText(Path.Combine(patch, "PatchNotes.txt"), "Bike Fitting 1.2.0");
        // This is the one file VersionInfo.info lists; the self-patch test deletes it later to
        // make the download fail.
        File.WriteAllText(Path.Combine(patch, "Files", "Player.exe"), new string('x', 200000));
        File.WriteAllText(Path.Combine(patch, "VersionInfo.info"), "<VersionInfo><Version>1.2.0</Version><Files><File Url=\"Files/Player.exe\" Path=\"Player.exe\"/></Files></VersionInfo>");
        return folder;
    }

    [Fact]
    public void UpToDateLauncherShowsNotesAndStartOpensTheLogin()
    {
        // Climbs four levels from the test binaries to the repository's stubs/update-server
        // folder, whose notes begin with the 1.0.0 text asserted below.
        Serve(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/update-server")));
        using (var host = new Host(0))
        {
            // START appears once the check has finished and found nothing newer, so waiting on it
            // first makes the following reads see the finished state.
            Assert.True(host.WaitFor(() => host.Show("Launcher/playOrUpdateBtn_GO") == "START"));
            Assert.Equal("v" + Application.version, host.Show("Launcher/versionCode_Text"));
            Assert.StartsWith("Bike Fitting 1.0.0", host.Show("Launcher/patchNotes_Text"));
            Assert.Equal("Already up to date", host.Show("Launcher/patcherLog_Text"));

            // The website click is seen only through the OpenURL line in the log. The start click
            // loads another scene, so the Launcher object is gone.
            host.Do("click Launcher/website_Btn", "click Launcher/playOrUpdateBtn_GO");
            Assert.Contains("OpenURL https://www.vendor.example/en-US/", host.Log);
            Assert.Null(GameObject.Find("Launcher"));
        }
    }

    [Fact]
    public void NewerVersionSelfPatchesAndRepairChecksAgain()
    {
        string folder = NewerVersionFolder();
        Serve(folder);
        using (var host = new Host(0))
        {
            // All three conditions mark a finished check that found a patch. Show returns null
            // when the button shows nothing or is inactive.
            Assert.True(host.WaitFor(() => host.Log.Contains("A patch is available") && host.Show("Launcher/playOrUpdateBtn_GO") == null
                && host.Show("Launcher/patchNotes_Text") == "Bike Fitting 1.2.0"));

            host.Do("click Launcher/playOrUpdateBtn_GO");
            // Right after the click, the button stays disabled while the self patch runs.
            Assert.Equal("(disabled)", host.Show("Launcher/playOrUpdateBtn_GO"));
            // The download reaches 100 before the patch stops for want of a self patcher, so the
            // launcher stays open.
            Assert.True(host.WaitFor(() => host.Show("Launcher/patcherLog_Text") == "Self patcher does not exist!"));
            Assert.Equal("100", host.Show("Launcher/patcherOverall_Progressbar"));
            Assert.NotNull(GameObject.Find("Launcher"));

            // Repair runs the check again: the button is disabled meanwhile and hidden again once
            // the newer version is found.
            host.Do("click Launcher/repair_Btn");
            Assert.Equal("(disabled)", host.Show("Launcher/playOrUpdateBtn_GO"));
            Assert.True(host.WaitFor(() => host.Show("Launcher/playOrUpdateBtn_GO") == null));

            // A self patch that fails is not applied.
            File.Delete(Path.Combine(folder, "BikeFitting", "Patch", "Files", "Player.exe"));
            // With the listed file deleted, the server answers 404 for it, so the download fails
            // and "Failed: " is logged. The short wait lets the UI show the same text.
            host.Do("click Launcher/playOrUpdateBtn_GO");
            Assert.True(host.WaitFor(() => host.Log.Contains("Failed: ")));
            host.Do("wait 0.2");
            Assert.StartsWith("Failed: ", host.Show("Launcher/patcherLog_Text"));
        }
    }

    [Fact]
    public void WithoutAServerTheLauncherLogsItsErrorsAndStartDoesNotProceed()
    {
        // Without Serve no rewrite is set; the test expects both the check and the notes fetch to
        // log errors and START never to appear.
        using (var host = new Host(0))
        {
            Assert.True(host.WaitFor(() => host.Log.Contains("ERROR: ") && host.Log.Contains("Can't fetch patch notes: ")));
            host.Do("click Launcher/playOrUpdateBtn_GO");
            Assert.NotNull(GameObject.Find("Launcher"));
            Assert.NotEqual("START", host.Show("Launcher/playOrUpdateBtn_GO"));
        }
    }

    [Fact]
    public void ClickWhileTheCheckRunsDoesNothing()
    {
        // A server that takes the connection and never answers keeps the check running.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        // The listener accepts connections into its backlog but never reads or answers, so the
        // launcher's request hangs.
        Environment.SetEnvironmentVariable("URL_REWRITE", "https://api.vendor.example http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
        try
        {
            using (var host = new Host(0))
            {
                // Half a second of player time starts the check, so the click comes while it runs.
                Player.Run(0.5);
                host.Do("click Launcher/playOrUpdateBtn_GO");
                Player.Run(0.5);
                Assert.NotNull(GameObject.Find("Launcher"));
                Assert.EndsWith("(disabled)", host.Show("Launcher/playOrUpdateBtn_GO"));
                Assert.DoesNotContain("Self Patching", host.Log);
            }
        }
        finally
        {
            // Stopped in finally so the port is released even when an assert fails; the Host is
            // disposed first, inside the try.
            silent.Stop();
        }
    }
}
