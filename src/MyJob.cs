/*
 * Refuses to run while a process named sickrun or proxymanager is active. Otherwise it reads a
 * folder, a proxy list path and an append flag from the command line and checks that both paths
 * exist. It then copies the list's text into proxies\proxies.txt under that folder, either
 * appended or overwriting. Next it launches proxymanager.exe from the folder, waits for its
 * window, sends seven Tabs and an Enter, and hides the window. Values pass between steps only
 * through the _Variables dictionary, which InitializeVariables fills before any step reads it, and
 * every step writes its number into stepId before it acts.
 */
using System;
using System.Linq;
using WinAutomation.Shared.Runtime;
using WinAutomation.Shared.Runtime.Variants;
using WinAutomation.Shared.Interface;
using WinAutomation.Actions.Runtime.Conditionals;
using WinAutomation.Actions.Runtime.WinAutomationActions;
using WinAutomation.Actions.Runtime.VariablesActions;
using WinAutomation.Actions.Runtime.FileFolderActions;
using WinAutomation.Actions.Runtime.SystemActions;
using WinAutomation.Actions.Runtime.MouseAndKeyboardActions;
using WinAutomation.Actions.Runtime.WaitActions;
using WinAutomation.Actions.Runtime.WindowsActions;
namespace WinAutomation.Actions.Runtime
{
    /// <summary>
    /// Runs the whole flow in one synchronous Execute call, reporting steps, notifications and the
    /// final outcome through the On... methods it inherits from CompiledJob.
    /// </summary>
    public class MyJob : CompiledJob
    {
        /// <summary>
        /// Every variable a step reads is created here with an empty value of its type. With the
        /// persistent-name list empty, Form1's completion handler never writes a config file for
        /// this job.
        /// </summary>
        public void InitializeVariables()
        {
            this._PersistentVariableNames = new string[] {  }; this._EncryptPersistent = false;
            // Only indices 0, 1 and 2 of this list are read: the tool's folder, the proxy list
            // path and the append flag, in that order.
            this._Variables.Add("commandlinearguments", new WinAutomation.Shared.Runtime.Variants.ListVariant<WinAutomation.Shared.Runtime.Variants.TextVariant>());
            this._Variables.Add("foldersick", new WinAutomation.Shared.Runtime.Variants.TextVariant());
            this._Variables.Add("pathproxylist", new WinAutomation.Shared.Runtime.Variants.TextVariant());
            this._Variables.Add("appendmode", new WinAutomation.Shared.Runtime.Variants.TextVariant());
            this._Variables.Add("newproxies", new WinAutomation.Shared.Runtime.Variants.TextVariant());
            // Receives the process ID returned when the proxy manager is launched.
            this._Variables.Add("appprocessid", new WinAutomation.Shared.Runtime.Variants.NumericVariant());
            this.UpdateVariablesWithPersistentValues();
        }
        public override void Execute()
        {
            // The job is registered with ActionRuntimeBase before any action runs. The reporting
            // fields below keep their initial values, ID 0 and an empty message, when no step
            // fails.
            ActionRuntimeBase.Job = this;
            this.InitializeVariables();
            int stepId = 0;
            int exceptionStepId = 0;
            int exceptionId = 0;
            string exceptionMessage = String.Empty;
            Exception exceptionInner = null;
            _PlaybackSpeed = 0;
            try
            {
                    // This guard and the next run before anything is read or written, so neither
                    // the proxy file nor a second manager instance is touched while either program
                    // is running.
                    OnEnteringStep(stepId = 1, "If Process", false);
                    if (WinAutomation.Actions.Runtime.Conditionals.Conditionals.IsProcessRunning(new WinAutomation.Shared.Runtime.Variants.TextVariant("sickrun")))
                    {
                        OnEnteringStep(stepId = 2, "Display Notification", false);
                        OnDisplayNotification((System.String)new WinAutomation.Shared.Runtime.Variants.TextVariant("Skipping as SickSubmitter is in the middle of a run."));
                        OnEnteringStep(stepId = 3, "End Job", false);
                        {
                            try
                            {
                                // The early exits pass status 0, no message and false. The
                                // validation exits further down pass a message and true instead.
                                WinAutomation.Shared.Runtime.Variants.Variant mystatus = new WinAutomation.Shared.Runtime.Variants.NumericVariant(0);
                                WinAutomation.Shared.Runtime.Variants.Variant myjobMessage = null;
                                WinAutomation.Actions.Runtime.Conditionals.Conditionals.EndJob(mystatus, myjobMessage, false);
                            }
                            catch (ActionException)
                            {
                                // An ActionException raised while ending the job goes to the outer
                                // handler, which reports it against this step's number.
                                throw;
                            }
                        }
                        OnEnteringStep(stepId = 4, "End If", false);
                    }
                    // A running proxymanager process also ends the job here, before a second
                    // instance could be launched by the later Run Application step.
                    OnEnteringStep(stepId = 5, "If Process", false);
                    if (WinAutomation.Actions.Runtime.Conditionals.Conditionals.IsProcessRunning(new WinAutomation.Shared.Runtime.Variants.TextVariant("proxymanager")))
                    {
                        OnEnteringStep(stepId = 6, "Display Notification", false);
                        OnDisplayNotification((System.String)new WinAutomation.Shared.Runtime.Variants.TextVariant("Skipping as Sick ProxyManger is running"));
                        OnEnteringStep(stepId = 7, "End Job", false);
                        {
                            try
                            {
                                WinAutomation.Shared.Runtime.Variants.Variant mystatus1 = new WinAutomation.Shared.Runtime.Variants.NumericVariant(0);
                                WinAutomation.Shared.Runtime.Variants.Variant myjobMessage1 = null;
                                WinAutomation.Actions.Runtime.Conditionals.Conditionals.EndJob(mystatus1, myjobMessage1, false);
                            }
                            catch (ActionException)
                            {
                                throw;
                            }
                        }
                        OnEnteringStep(stepId = 8, "End If", false);
                    }
                    OnEnteringStep(stepId = 9, "Get Command Line Arguments", false);
                    {
                        try
                        {
                            // The list is copied into a Variant, filled by reference by the action
                            // and stored back. Every action below that outputs a value follows the
                            // same copy, call and write-back pattern.
                            WinAutomation.Shared.Runtime.Variants.Variant listOfArguments = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(this._Variables["commandlinearguments"]);
                            WinAutomation.Actions.Runtime.WinAutomationActions.WinAutomationActions.GetCommandLineArguments(ref listOfArguments);
                            // An ActionException from this step is ignored by the empty catch,
                            // leaving the list as InitializeVariables created it.
                            this._Variables["commandlinearguments"] = listOfArguments;
                        }
                        catch (ActionException)
                        {
                        }
                    }
                    OnEnteringStep(stepId = 10, "Label", false);
                    OnEnteringStep(stepId = 13, "If", false);
                    // Only when this comparison of the argument count with 2 succeeds are the
                    // three arguments read and checked. Otherwise the job ends with Invalid
                    // Parameters before any file is read or written.
                    if (WinAutomation.Actions.Runtime.Conditionals.Conditionals.If(this._Variables["commandlinearguments"].GetProperty("Count"), new WinAutomation.Shared.Runtime.Variants.NumericVariant(2), 3, false))
                    {
                        OnEnteringStep(stepId = 14, "Set Variable", false);
                        {
                            try
                            {
                                // A failure reading argument 0 is ignored, so foldersick stays
                                // empty. Directory.Exists then returns false for it, and the job
                                // ends with Folder Not Found.
                                WinAutomation.Shared.Runtime.Variants.Variant variableValue = this._Variables["commandlinearguments"][new WinAutomation.Shared.Runtime.Variants.NumericVariant(0)];
                                WinAutomation.Shared.Runtime.Variants.Variant folderVariable = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(this._Variables["foldersick"]);
                                WinAutomation.Actions.Runtime.VariablesActions.Variables.SetVariable(variableValue, ref folderVariable);
                                this._Variables["foldersick"] = folderVariable;
                            }
                            catch (ActionException)
                            {
                            }
                        }
                        OnEnteringStep(stepId = 15, "Set Variable", false);
                        {
                            try
                            {
                                // A failure reading argument 1 leaves pathproxylist empty.
                                // File.Exists returns false for an empty path, so the job then
                                // ends with Proxy File Not Found.
                                WinAutomation.Shared.Runtime.Variants.Variant variableValue1 = this._Variables["commandlinearguments"][new WinAutomation.Shared.Runtime.Variants.NumericVariant(1)];
                                WinAutomation.Shared.Runtime.Variants.Variant proxyListVariable = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(this._Variables["pathproxylist"]);
                                WinAutomation.Actions.Runtime.VariablesActions.Variables.SetVariable(variableValue1, ref proxyListVariable);
                                this._Variables["pathproxylist"] = proxyListVariable;
                            }
                            catch (ActionException)
                            {
                            }
                        }
                        OnEnteringStep(stepId = 16, "Set Variable", false);
                        {
                            try
                            {
                                // Argument 2 is kept as text and only ever compared with the text
                                // true at the append test below.
                                WinAutomation.Shared.Runtime.Variants.Variant variableValue2 = this._Variables["commandlinearguments"][new WinAutomation.Shared.Runtime.Variants.NumericVariant(2)];
                                WinAutomation.Shared.Runtime.Variants.Variant appendModeVariable = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(this._Variables["appendmode"]);
                                WinAutomation.Actions.Runtime.VariablesActions.Variables.SetVariable(variableValue2, ref appendModeVariable);
                                this._Variables["appendmode"] = appendModeVariable;
                            }
                            catch (ActionException)
                            {
                            }
                        }
                        OnEnteringStep(stepId = 17, "If File Exists", false);
                        // The proxy file is checked before the folder, so when both are missing
                        // the reported message is Proxy File Not Found.
                        if (!System.IO.File.Exists((System.String)this._Variables["pathproxylist"]))
                        {
                            OnEnteringStep(stepId = 18, "End Job", false);
                            {
                                try
                                {
                                    WinAutomation.Shared.Runtime.Variants.Variant mystatus2 = new WinAutomation.Shared.Runtime.Variants.NumericVariant(0);
                                    WinAutomation.Shared.Runtime.Variants.Variant myjobMessage2 = new WinAutomation.Shared.Runtime.Variants.TextVariant("Proxy File Not Found");
                                    // Here a message and true are passed, unlike the early exits,
                                    // so the reason for stopping goes to the runtime with the
                                    // job's end.
                                    WinAutomation.Actions.Runtime.Conditionals.Conditionals.EndJob(mystatus2, myjobMessage2, true);
                                }
                                catch (ActionException)
                                {
                                    throw;
                                }
                            }
                            OnEnteringStep(stepId = 19, "End If", false);
                        }
                        OnEnteringStep(stepId = 20, "If Folder Exists", false);
                        // Directory.Exists also returns false for a path that names a file rather
                        // than a folder, which ends the job here too.
                        if (!System.IO.Directory.Exists((System.String)this._Variables["foldersick"]))
                        {
                            OnEnteringStep(stepId = 21, "End Job", false);
                            {
                                try
                                {
                                    WinAutomation.Shared.Runtime.Variants.Variant mystatus3 = new WinAutomation.Shared.Runtime.Variants.NumericVariant(0);
                                    WinAutomation.Shared.Runtime.Variants.Variant myjobMessage3 = new WinAutomation.Shared.Runtime.Variants.TextVariant("Folder Not Found");
                                    WinAutomation.Actions.Runtime.Conditionals.Conditionals.EndJob(mystatus3, myjobMessage3, true);
                                }
                                catch (ActionException)
                                {
                                    throw;
                                }
                            }
                            OnEnteringStep(stepId = 22, "End If", false);
                        }
                        OnEnteringStep(stepId = 23, "Go To", false);
                    }
                    else
                    {
                        // Reached only when the argument count test fails. The job ends with
                        // status 0 and the message Invalid Parameters, and no file is read or
                        // written.
                        OnEnteringStep(stepId = 25, "End Job", false);
                        {
                            try
                            {
                                WinAutomation.Shared.Runtime.Variants.Variant mystatus4 = new WinAutomation.Shared.Runtime.Variants.NumericVariant(0);
                                WinAutomation.Shared.Runtime.Variants.Variant myjobMessage4 = new WinAutomation.Shared.Runtime.Variants.TextVariant("Invalid Parameters");
                                WinAutomation.Actions.Runtime.Conditionals.Conditionals.EndJob(mystatus4, myjobMessage4, true);
                            }
                            catch (ActionException)
                            {
                                throw;
                            }
                        }
                        OnEnteringStep(stepId = 26, "End If", false);
                        OnEnteringStep(stepId = 27, "End Job", false);
                        {
                            try
                            {
                                WinAutomation.Shared.Runtime.Variants.Variant mystatus5 = new WinAutomation.Shared.Runtime.Variants.NumericVariant(0);
                                WinAutomation.Shared.Runtime.Variants.Variant myjobMessage5 = new WinAutomation.Shared.Runtime.Variants.TextVariant("");
                                WinAutomation.Actions.Runtime.Conditionals.Conditionals.EndJob(mystatus5, myjobMessage5, true);
                            }
                            catch (ActionException)
                            {
                                throw;
                            }
                        }
                        OnEnteringStep(stepId = 28, "Label", false);
                    }
                    // The whole proxy list is read as one text value. The three IDs listed in the
                    // catch reach the outer handler and stop the job. Any other ActionException is
                    // ignored, and newproxies keeps its previous value for the write below.
                    OnEnteringStep(stepId = 29, "Read Text from File", false);
                    {
                        try
                        {
                            WinAutomation.Shared.Runtime.Variants.Variant textFilePath = this._Variables["pathproxylist"];
                            WinAutomation.Shared.Runtime.Variants.Variant textFromFile = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(this._Variables["newproxies"]);
                            WinAutomation.Actions.Runtime.FileFolderActions.FileFolderActions.ReadTextFromFile(textFilePath, ref textFromFile, false);
                            this._Variables["newproxies"] = textFromFile;
                        }
                        catch (ActionException exception1)
                        {
                            if (exception1.ID == 1040701)
                            {
                                throw;
                            }
                            else if (exception1.ID == 1040702)
                            {
                                throw;
                            }
                            else if (exception1.ID == 1040703)
                            {
                                throw;
                            }
                        }
                    }
                    OnEnteringStep(stepId = 30, "If", false);
                    // The write mode comes from the third argument compared with the text true.
                    // Both branches build the same target path and differ only in the third
                    // argument to WriteTextToFile: true here, false in the else branch.
                    if (WinAutomation.Actions.Runtime.Conditionals.Conditionals.If(this._Variables["appendmode"], new WinAutomation.Shared.Runtime.Variants.TextVariant("true"), 0, false))
                    {
                        OnEnteringStep(stepId = 31, "Write Text To File", false);
                        {
                            try
                            {
                                // The target is the folder followed by \proxies\proxies.txt. For
                                // example, the folder D:\App gives D:\App\proxies\proxies.txt.
                                WinAutomation.Shared.Runtime.Variants.Variant newtextFilePath = new WinAutomation.Shared.Runtime.Variants.TextVariant("") + this._Variables["foldersick"] + new WinAutomation.Shared.Runtime.Variants.TextVariant("\\proxies\\proxies.txt");
                                WinAutomation.Shared.Runtime.Variants.Variant textToWrite = this._Variables["newproxies"];
                                // The new list is added after whatever the file already holds, so
                                // the entries of repeated runs accumulate. Only ID 1040601 stops
                                // the job; any other ActionException is ignored and the flow
                                // continues.
                                WinAutomation.Actions.Runtime.FileFolderActions.FileFolderActions.WriteTextToFile(newtextFilePath, textToWrite, true, 1);
                            }
                            catch (ActionException exception2)
                            {
                                if (exception2.ID == 1040601)
                                {
                                    throw;
                                }
                            }
                        }
                        OnEnteringStep(stepId = 32, "Else", false);
                    }
                    else
                    {
                        OnEnteringStep(stepId = 33, "Write Text To File", false);
                        {
                            try
                            {
                                WinAutomation.Shared.Runtime.Variants.Variant newtextFilePath1 = new WinAutomation.Shared.Runtime.Variants.TextVariant("") + this._Variables["foldersick"] + new WinAutomation.Shared.Runtime.Variants.TextVariant("\\proxies\\proxies.txt");
                                WinAutomation.Shared.Runtime.Variants.Variant textToWrite1 = this._Variables["newproxies"];
                                // The file's content is replaced with the new list. As in the
                                // append branch, only ID 1040601 stops the job.
                                WinAutomation.Actions.Runtime.FileFolderActions.FileFolderActions.WriteTextToFile(newtextFilePath1, textToWrite1, false, 1);
                            }
                            catch (ActionException exception3)
                            {
                                if (exception3.ID == 1040601)
                                {
                                    throw;
                                }
                            }
                        }
                        OnEnteringStep(stepId = 34, "End If", false);
                    }
                    OnEnteringStep(stepId = 35, "Run Application", false);
                    {
                        try
                        {
                            // The manager is launched only after the proxy file has been written,
                            // from the same folder, with no arguments and with that folder as its
                            // working directory.
                            WinAutomation.Shared.Runtime.Variants.Variant filePath = new WinAutomation.Shared.Runtime.Variants.TextVariant("") + this._Variables["foldersick"] + new WinAutomation.Shared.Runtime.Variants.TextVariant("\\proxymanager.exe");
                            WinAutomation.Shared.Runtime.Variants.Variant arguments = new WinAutomation.Shared.Runtime.Variants.TextVariant("");
                            WinAutomation.Shared.Runtime.Variants.Variant workingDirectory = this._Variables["foldersick"];
                            WinAutomation.Shared.Runtime.Variants.Variant processID = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(this._Variables["appprocessid"]);
                            WinAutomation.Shared.Runtime.Variants.Variant terminalProcessID = null;
                            WinAutomation.Shared.Runtime.Variants.Variant windowHandle = null;
                            WinAutomation.Actions.Runtime.SystemActions.SystemActions.RunApplication(filePath, arguments, workingDirectory, ref processID, ref terminalProcessID, ref windowHandle, 0, 1, false, 10);
                            // The process ID filled in by RunApplication is written back to
                            // appprocessid.
                            this._Variables["appprocessid"] = processID;
                        }
                        catch (ActionException exception4)
                        {
                            if (exception4.ID == 1100101)
                            {
                                throw;
                            }
                            else if (exception4.ID == 1100102)
                            {
                                throw;
                            }
                            else if (exception4.ID == 1100103)
                            {
                                throw;
                            }
                            else if (exception4.ID == 1100104)
                            {
                                throw;
                            }
                        }
                    }
                    OnEnteringStep(stepId = 36, "Block Input", false);
                    {
                        try
                        {
                            // Keyboard and mouse input is blocked before the wait, so the user's
                            // own input cannot move focus between the window appearing and the
                            // keystrokes being sent.
                            WinAutomation.Actions.Runtime.MouseAndKeyboardActions.MouseAndKeyboardActions.BlockInput(true);
                        }
                        catch (ActionException exception5)
                        {
                            if (exception5.ID == 1090101)
                            {
                                throw;
                            }
                            else if (exception5.ID == 1090102)
                            {
                                throw;
                            }
                        }
                    }
                    OnEnteringStep(stepId = 37, "Wait For Window", true);
                    {
                        try
                        {
                            // The window is matched by both this title and this class name. Send
                            // Keys names no target window, so its keystrokes go to whichever
                            // window has focus once this wait ends.
                            WinAutomation.Shared.Runtime.Variants.Variant windowTitle = new WinAutomation.Shared.Runtime.Variants.TextVariant("Proxy Manager");
                            WinAutomation.Shared.Runtime.Variants.Variant windowClassName = new WinAutomation.Shared.Runtime.Variants.TextVariant("AutoIt v3 GUI");
                            WinAutomation.Shared.Runtime.Variants.Variant windowHandle1 = null;
                            WinAutomation.Actions.Runtime.WaitActions.WaitActions.WaitForWindow(windowTitle, windowClassName, windowHandle1, false, 0, true, true, 10);
                        }
                        catch (ActionException exception6)
                        {
                            if (exception6.ID == 1170501)
                            {
                                throw;
                            }
                            else if (exception6.ID == 1170502)
                            {
                                throw;
                            }
                            else if (exception6.ID == 1170503)
                            {
                                throw;
                            }
                            else if (exception6.ID == 1170504)
                            {
                                throw;
                            }
                        }
                    }
                    OnEnteringStep(stepId = 38, "Send Keys", false);
                    {
                        try
                        {
                            // Seven Tabs then Enter move focus seven controls along the window's
                            // tab order and press the control reached. Any change to that window's
                            // layout changes which control this lands on.
                            WinAutomation.Shared.Runtime.Variants.Variant keystrokes = new WinAutomation.Shared.Runtime.Variants.TextVariant("{Tab}{Tab}{Tab}{Tab}{Tab}{Tab}{Tab}{Enter}");
                            WinAutomation.Actions.Runtime.MouseAndKeyboardActions.MouseAndKeyboardActions.SendKeystrokes(keystrokes, 10);
                        }
                        catch (ActionException exception7)
                        {
                            if (exception7.ID == 1090701)
                            {
                                throw;
                            }
                            else if (exception7.ID == 1090702)
                            {
                                throw;
                            }
                            else if (exception7.ID == 1090703)
                            {
                                throw;
                            }
                            else if (exception7.ID == 1090704)
                            {
                                throw;
                            }
                        }
                    }
                    OnEnteringStep(stepId = 39, "Set Window Visibility", false);
                    {
                        try
                        {
                            // The same title and class pair picks the window again for hiding.
                            // Only its visibility changes; the process keeps running.
                            WinAutomation.Shared.Runtime.Variants.Variant windowTitle1 = new WinAutomation.Shared.Runtime.Variants.TextVariant("Proxy Manager");
                            WinAutomation.Shared.Runtime.Variants.Variant windowClassName1 = new WinAutomation.Shared.Runtime.Variants.TextVariant("AutoIt v3 GUI");
                            WinAutomation.Shared.Runtime.Variants.Variant windowHandle2 = null;
                            WinAutomation.Actions.Runtime.WindowsActions.WindowsActions.SetWindowVisibility(windowTitle1, windowClassName1, windowHandle2, false, false);
                        }
                        catch (ActionException exception8)
                        {
                            if (exception8.ID == 1080301)
                            {
                                throw;
                            }
                            else if (exception8.ID == 1080302)
                            {
                                throw;
                            }
                            else if (exception8.ID == 1080303)
                            {
                                throw;
                            }
                        }
                    }
            }
            catch (ActionException ex)
            {
                // Action failures keep their own ID. stepId still holds the number of the last
                // step entered, because each OnEnteringStep call assigns it before the step acts.
                exceptionId = ex.ID;
                exceptionStepId = stepId;
                exceptionMessage = ex.Message;
                exceptionInner = ex.InnerException;
            }
            catch (Exception ex)
            {
                // Any other exception is reported with ID -1 and kept whole as the inner
                // exception.
                exceptionId = -1;
                exceptionStepId = stepId;
                exceptionMessage = ex.Message;
                exceptionInner = ex;
            }
            // Input blocked at step 36 is released once a later step has been entered, on success
            // and after either catch alike.
            if (stepId > 36)
            {
                WinAutomation.Actions.Runtime.MouseAndKeyboardActions.MouseAndKeyboardActions.BlockInput(false);
            }
            // Reached after the try both on success, with exceptionId 0, and after either catch,
            // so the outcome is always passed on with the flow name Main Flow.
            OnJobCompleted(exceptionId, exceptionMessage, "Main Flow", exceptionStepId, exceptionInner);
        }
    }
}
