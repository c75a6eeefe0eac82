/*
 * Launches companion programs through dotnet, finding each built dll by taking this test project's
 * output path relative to tests/ValdeLor.Tests and applying it under stubs/<name>. Device feeds
 * commands on standard input and collects everything printed. TrackingServer holds a server
 * process open until it reports it is listening, collects its output lines and kills it on
 * dispose.
 */
using System.Diagnostics;
using Xunit;

namespace ValdeLor.Tests;

// Runs the device and tracking-server stand-ins as their own processes, built beside this test project.
internal static class Programs
{
    /// <summary>
    /// This is both where the solution-file search starts and the path that is made relative to the
    /// test project.
    /// </summary>
    private static readonly string s_sTestOutput = AppContext.BaseDirectory;

    private static string ProgramPath(string sName)
    {
        string sDir = s_sTestOutput;
        while (!File.Exists(Path.Combine(sDir, "ValdeLor.sln")))
            sDir = Path.GetDirectoryName(sDir)!;
        // The configuration and framework folders under the test project, such as bin/Debug/...,
        // are reused below stubs/<name>.
        string sBuild = Path.GetRelativePath(Path.Combine(sDir, "tests", "ValdeLor.Tests"), s_sTestOutput);
        return Path.Combine(sDir, "stubs", sName, sBuild, sName + ".dll");
    }

    internal static Process Start(string sName, string sArguments, string? sDataDir = null)
    {
        // The dll path is quoted in case it contains spaces. Redirecting the standard streams
        // requires UseShellExecute to be false.
        ProcessStartInfo psi = new("dotnet", $"\"{ProgramPath(sName)}\" {sArguments}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        if (sDataDir != null)
            psi.Environment["DEVICE_DATA_DIR"] = sDataDir;
        return Process.Start(psi)!;
    }

    /// <summary>
    /// Each call creates a new temporary directory with its own prefix; nothing here deletes it.
    /// </summary>
    internal static string NewDataDir() => Directory.CreateTempSubdirectory("valdelor-").FullName;

    // Runs the device with the commands, one a line, and returns all it printed.
    internal static string Device(string sDataDir, params string[] asCommands)
    {
        using Process p = Start("Device", string.Empty, sDataDir);
        // Output is read before the input is written, so the child cannot block on a full output
        // pipe while the test is still writing.
        Task<string> tOutput = p.StandardOutput.ReadToEndAsync();
        p.StandardInput.Write(string.Join("\n", asCommands) + "\n");
        // Closing standard input tells the device that no more commands will come, so it can exit.
        p.StandardInput.Close();
        Assert.True(p.WaitForExit(120_000), "the device did not stop");
        return tOutput.Result;
    }
}

// The tracking-server stand-in, on loopback, with its own users file.
internal sealed class TrackingServer : IDisposable
{
    private readonly Process m_pServer;
    private readonly List<string> m_lsLog = [];

    /// <summary>
    /// The users text is written as a single line to a new file in a fresh directory.
    /// </summary>
    internal TrackingServer(int nPort = 5014, string sUsers = "alice secret 77")
    {
        string sUsersFile = Path.Combine(Programs.NewDataDir(), "users.txt");
        File.WriteAllText(sUsersFile, sUsers + "\n");
        m_pServer = Programs.Start("PegasusServer", $"\"{sUsersFile}\" {nPort}");
        using ManualResetEventSlim mreListening = new();
        m_pServer.OutputDataReceived += (_, e) =>
        {
            // The lock is needed because output lines arrive on another thread while Log may be
            // reading the list.
            lock (m_lsLog)
            {
                // A null Data value marks the end of the output stream and is not stored.
                if (e.Data != null)
                    m_lsLog.Add(e.Data);
            }
            if (e.Data?.StartsWith("listening") == true)
                mreListening.Set();
        };
        m_pServer.BeginOutputReadLine();
        // If no "listening" line appears within 30 seconds, the process is killed and the test
        // fails. Otherwise callers can connect as soon as the constructor returns.
        if (!mreListening.Wait(30_000))
        {
            Dispose();
            Assert.Fail("the tracking server did not start");
        }
    }

    internal string Log
    {
        get
        {
            // The short sleep gives the output handler time to store recent lines, and the
            // returned text is a snapshot taken at that moment.
            Thread.Sleep(300);
            lock (m_lsLog)
                return string.Join("\n", m_lsLog);
        }
    }

    public void Dispose()
    {
        // Kill followed by WaitForExit makes sure the process has ended before its handle is
        // released.
        m_pServer.Kill();
        m_pServer.WaitForExit();
        m_pServer.Dispose();
    }
}
