/*
 * Stand-in: the job runtime's actions, written for the replacement runtime in this folder from
 * what the compiled job calls. Files, processes and variables are handled with .NET itself; the
 * desktop work (finding, focusing and hiding windows, sending keys) is done on X11 by Debian's
 * xdotool. BlockInput is a plain stand-in that only keeps whether input is blocked: on X11 it
 * can't block the keyboard and mouse without keeping the job's own keystrokes from the window too.
 * A failing action raises an ActionException with the ID the job's handler names for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WinAutomation.Shared.Interface;
using WinAutomation.Shared.Runtime;
using WinAutomation.Shared.Runtime.Variants;

namespace WinAutomation.Actions.Runtime
{
    /// <summary>Runs Debian's xdotool against the X display in DISPLAY.</summary>
    internal static class Xdotool
    {
        public static bool TryRun(out string output, IEnumerable<string> arguments)
        {
            output = null;
            var startInfo = new ProcessStartInfo("xdotool", string.Join(" ", arguments.Select(a => "'" + a.Replace("'", "'\\''") + "'")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
        }

        /// <summary>The first window whose title and class are exactly these, or null. xdotool's
        /// search takes one pattern, so it finds the class and each window's title is compared.</summary>
        public static string FindWindow(Variant title, Variant className, bool onlyVisible)
        {
            string classPattern = "^" + Regex.Replace((string)className, @"[\\.^$*+?()\[\]{}|]", @"\$0") + "$";
            var search = onlyVisible ? new[] { "search", "--onlyvisible", "--class", classPattern } : new[] { "search", "--class", classPattern };
            if (!TryRun(out string windows, search))
            {
                return null;
            }
            return windows.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(window => TryRun(out string name, new[] { "getwindowname", window }) && name.TrimEnd('\n') == (string)title);
        }
    }
}

namespace WinAutomation.Actions.Runtime.Conditionals
{
    public static class Conditionals
    {
        public static bool IsProcessRunning(Variant processName)
        {
            return Process.GetProcessesByName((string)processName).Length > 0;
        }

        /// <summary>Compares numbers as numbers and anything else as text. Operators: 0 equal,
        /// 1 not equal, 2 greater than, 3 greater than or equal, 4 less than, 5 less than or equal.</summary>
        public static bool If(Variant left, Variant right, int comparison, bool ignoreCase)
        {
            int order = left is NumericVariant leftNumber && right is NumericVariant rightNumber
                ? leftNumber.Value.CompareTo(rightNumber.Value)
                : string.Compare((string)left, (string)right, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            switch (comparison)
            {
                case 0: return order == 0;
                case 1: return order != 0;
                case 2: return order > 0;
                case 3: return order >= 0;
                case 4: return order < 0;
                case 5: return order <= 0;
                default: throw new ActionException(1, "Unknown comparison " + comparison + ".");
            }
        }

        /// <summary>Ends the job: with an error and its message, or cleanly with ID 0.</summary>
        public static void EndJob(Variant status, Variant message, bool withError)
        {
            CompiledJob.ExitCode = ((NumericVariant)status).Value;
            throw withError ? new ActionException(1, (string)message) : new ActionException(0, "");
        }
    }
}

namespace WinAutomation.Actions.Runtime.WinAutomationActions
{
    public static class WinAutomationActions
    {
        public static void GetCommandLineArguments(ref Variant arguments)
        {
            var list = new ListVariant<TextVariant>();
            foreach (string argument in CompiledJob.CommandLineArguments)
            {
                list.Add(new TextVariant(argument));
            }
            arguments = list;
        }
    }
}

namespace WinAutomation.Actions.Runtime.VariablesActions
{
    public static class Variables
    {
        public static void SetVariable(Variant value, ref Variant variable)
        {
            variable = Variant.CreateVariant(value);
        }
    }
}

namespace WinAutomation.Actions.Runtime.FileFolderActions
{
    public static class FileFolderActions
    {
        public static void ReadTextFromFile(Variant path, ref Variant text, bool storeAsList)
        {
            string content;
            try
            {
                content = File.ReadAllText((string)path);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
                throw new ActionException(1040701, "Can't read the file " + (string)path + ": " + exception.Message, exception);
            }
            if (!storeAsList)
            {
                text = new TextVariant(content);
                return;
            }
            var lines = new ListVariant<TextVariant>();
            foreach (string line in content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                lines.Add(new TextVariant(line));
            }
            text = lines;
        }

        /// <summary>Writes or appends the text; encoding 1, the only one the job uses, is UTF-8.</summary>
        public static void WriteTextToFile(Variant path, Variant text, bool append, int encoding)
        {
            var utf8 = new UTF8Encoding(false);
            try
            {
                if (append)
                {
                    File.AppendAllText((string)path, (string)text, utf8);
                }
                else
                {
                    File.WriteAllText((string)path, (string)text, utf8);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
                throw new ActionException(1040601, "Can't write the file " + (string)path + ": " + exception.Message, exception);
            }
        }
    }
}

namespace WinAutomation.Actions.Runtime.SystemActions
{
    public static class SystemActions
    {
        /// <summary>Starts the file and fills in its process ID. Mono runs a .NET exe by itself. It
        /// can't tell when an application is idle, so the launch doesn't wait for that.</summary>
        public static void RunApplication(Variant filePath, Variant arguments, Variant workingDirectory, ref Variant processID,
            ref Variant terminalProcessID, ref Variant windowHandle, int windowStyle, int afterLaunch, bool runAsAdministrator, int timeout)
        {
            string file = (string)filePath;
            if (!File.Exists(file))
            {
                throw new ActionException(1100101, "The application " + file + " was not found.");
            }
            try
            {
                Process process = Process.Start(new ProcessStartInfo(file, (string)arguments)
                {
                    WorkingDirectory = (string)workingDirectory,
                    UseShellExecute = false,
                });
                processID = new NumericVariant(process.Id);
            }
            catch (System.ComponentModel.Win32Exception exception)
            {
                throw new ActionException(1100101, "Can't start " + file + ": " + exception.Message, exception);
            }
        }
    }
}

namespace WinAutomation.Actions.Runtime.MouseAndKeyboardActions
{
    public static class MouseAndKeyboardActions
    {
        /// <summary>Whether the job has input blocked, as BlockInput last set it.</summary>
        public static bool InputBlocked { get; private set; }

        /// <summary>Plain stand-in: blocks nothing (see the top of this file), only keeps the state
        /// in InputBlocked.</summary>
        public static void BlockInput(bool block)
        {
            InputBlocked = block;
        }

        /// <summary>Sends {Name} keys (Enter is X11's Return) and plain characters to the focused
        /// window, pausing the delay in milliseconds after each.</summary>
        public static void SendKeystrokes(Variant keystrokes, int delay)
        {
            string keys = (string)keystrokes;
            var arguments = new List<string>();
            for (int i = 0; i < keys.Length; i++)
            {
                int end = keys.IndexOf('}', i);
                if (keys[i] == '{' && end > i + 1)
                {
                    string name = keys.Substring(i + 1, end - i - 1);
                    arguments.AddRange(new[] { "key", name == "Enter" ? "Return" : name });
                    i = end;
                }
                else
                {
                    arguments.AddRange(new[] { "type", keys[i].ToString() });
                }
                arguments.AddRange(new[] { "sleep", (delay / 1000.0).ToString(CultureInfo.InvariantCulture) });
            }
            if (!Xdotool.TryRun(out _, arguments))
            {
                throw new ActionException(1090701, "Can't send the keystrokes " + keys + ".");
            }
        }
    }
}

namespace WinAutomation.Actions.Runtime.WaitActions
{
    public static class WaitActions
    {
        /// <summary>Waits up to the timeout in seconds for a visible window with this title and
        /// class, and focuses it. The job always matches by title and class.</summary>
        public static void WaitForWindow(Variant windowTitle, Variant windowClassName, Variant windowHandle, bool byHandle,
            int waitFor, bool focusWindow, bool failOnTimeout, int timeout)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(timeout);
            string window;
            while ((window = Xdotool.FindWindow(windowTitle, windowClassName, true)) == null)
            {
                if (DateTime.UtcNow > deadline)
                {
                    if (failOnTimeout)
                    {
                        throw new ActionException(1170501, "No window " + (string)windowTitle + " appeared within " + timeout + " seconds.");
                    }
                    return;
                }
                Thread.Sleep(200);
            }
            if (focusWindow && !Xdotool.TryRun(out _, new[] { "windowfocus", window }))
            {
                throw new ActionException(1170501, "Can't focus the window " + (string)windowTitle + ".");
            }
        }
    }
}

namespace WinAutomation.Actions.Runtime.WindowsActions
{
    public static class WindowsActions
    {
        public static void SetWindowVisibility(Variant windowTitle, Variant windowClassName, Variant windowHandle, bool byHandle, bool visible)
        {
            string window = Xdotool.FindWindow(windowTitle, windowClassName, !visible);
            if (window == null || !Xdotool.TryRun(out _, new[] { visible ? "windowmap" : "windowunmap", window }))
            {
                throw new ActionException(1080301, "Can't find the window " + (string)windowTitle + ".");
            }
        }
    }
}
