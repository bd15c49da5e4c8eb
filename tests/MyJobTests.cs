/*
 * Runs MyJob as Form1 joins it, without a runtime key (the runtime refuses any key), against
 * folders made under the temp folder. Needs an X display (xvfb-run) and MONO_IOMAP=all for the
 * job's backslash paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WinAutomation.Actions.Runtime;
using WinAutomation.Actions.Runtime.MouseAndKeyboardActions;
using WinAutomation.Shared.Runtime;
using Xunit;

public class MyJobTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "myjob-" + Guid.NewGuid().ToString("N"));
    private readonly string list;
    private readonly string proxyFile;
    private readonly List<string> notifications = new List<string>();

    public MyJobTests()
    {
        Directory.CreateDirectory(Path.Combine(folder, "proxies"));
        list = Path.Combine(folder, "list.txt");
        File.WriteAllText(list, "10.0.0.1:8080\n10.0.0.2:3128\n");
        proxyFile = Path.Combine(folder, "proxies", "proxies.txt");
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    private RunResult Run(MyJob job, params string[] arguments)
    {
        RunResult result = null;
        CompiledJob.CommandLineArguments = new List<string>(arguments);
        job.JobCompleted += runResult => result = runResult;
        job.DisplayNotification += notifications.Add;
        job.LoadPersistentVariablesForCompiledJobs();
        job.Execute();
        return result;
    }

    private RunResult Run(params string[] arguments)
    {
        return Run(new MyJob(), arguments);
    }

    private static Process Start(string file, string arguments, string workingDirectory)
    {
        return Process.Start(new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = workingDirectory,
        });
    }

    [Fact]
    public void TheStartIsRefusedByTheRuntimeKey()
    {
        string exeFolder = Directory.CreateDirectory(Path.Combine(folder, "exe")).FullName;
        string exe = Path.Combine(exeFolder, "MyJob.exe");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MyJob.exe"), exe);

        using (Process process = Start(exe, "\"" + folder + "\" \"" + list + "\" true", exeFolder))
        {
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.EndsWith("Error in action #1 'If Process' in Main Flow: The runtime key is not valid.", error);
        }
        Assert.False(File.Exists(proxyFile));
    }

    [Theory]
    [InlineData("sickrun", "Skipping as SickSubmitter is in the middle of a run.")]
    [InlineData("proxymanager", "Skipping as Sick ProxyManger is running")]
    public void ARunningProgramSkipsTheJob(string processName, string notification)
    {
        string program = Path.Combine(folder, processName);
        File.Copy("/bin/sleep", program);
        using (Process process = Start(program, "30", folder))
        {
            try
            {
                RunResult result = Run(folder, list, "true");
                Assert.Equal(RunStatus.Succeeded, result.RunStatus);
                Assert.Equal(new[] { notification }, notifications);
                Assert.False(File.Exists(proxyFile));
            }
            finally
            {
                process.Kill();
            }
        }
    }

    [Fact]
    public void TheArgumentsAreChecked()
    {
        Assert.Equal("Invalid Parameters", Run(folder).ErrorMessage);
        Assert.Equal("Proxy File Not Found", Run(folder, list + ".missing", "true").ErrorMessage);
        RunResult result = Run(folder + "-missing", list, "true");
        Assert.Equal(RunStatus.Failed, result.RunStatus);
        Assert.Equal("#21 'End Job' in Main Flow", result.FailedAction);
        Assert.Equal("Folder Not Found", result.ErrorMessage);
        Assert.False(File.Exists(proxyFile));
    }

    [Fact]
    public void TheListReplacesOrIsAppendedToTheProxyFile()
    {
        File.WriteAllText(proxyFile, "old\n");
        Run(folder, list);
        Assert.Equal(File.ReadAllText(list), File.ReadAllText(proxyFile));

        RunResult result = Run(folder, list, "true");
        Assert.Equal(File.ReadAllText(list) + File.ReadAllText(list), File.ReadAllText(proxyFile));
        Assert.Equal("#35 'Run Application' in Main Flow", result.FailedAction);
        Assert.Contains("proxymanager.exe was not found", result.ErrorMessage);
    }

    [Fact]
    public void TheProxyManagerIsLaunchedDrivenAndHidden()
    {
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProxyManager.exe"), Path.Combine(folder, "proxymanager.exe"));
        var job = new MyJob();
        RunResult result = Run(job, folder, list, "true");
        using (Process manager = Process.GetProcessById(Convert.ToInt32((string)job.JobVariables["appprocessid"])))
        {
            try
            {
                Assert.Equal(RunStatus.Succeeded, result.RunStatus);
                Assert.False(MouseAndKeyboardActions.InputBlocked);
                Assert.Equal(File.ReadAllText(list), File.ReadAllText(proxyFile));
                string log = Path.Combine(folder, "proxymanager.log");
                for (int wait = 0; wait < 50 && !File.Exists(log); wait++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal("Button 8" + Environment.NewLine, File.ReadAllText(log));
                using (Process search = Start("xdotool", "search --onlyvisible --name \"^Proxy Manager$\"", folder))
                {
                    Assert.Equal("", search.StandardOutput.ReadToEnd());
                }
            }
            finally
            {
                manager.Kill();
                manager.WaitForExit();
            }
        }
    }
}
