/*
 * Hosts MyJob inside a form. When the form loads it wires the job's events, runs the job to
 * completion on the UI thread and then closes, turning the outcome into the process exit code and
 * console output.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WinAutomation.Shared.Runtime;
using System.IO;
using System.Reflection;

namespace WinAutomation.Actions.Runtime
{
    public class Form1 : Form
    {
        private MyJob myJob;
        private string[] _CommandLineArguments;

        public Form1(string[] args)
        {
            _CommandLineArguments = args;
            this.Load += new EventHandler(Form1_Load);
        }
        
        /// <summary>
        /// Sets the process exit code and writes a failed run's action and message to standard
        /// error. The persistent variables are saved beside the executable as its name with .config
        /// only when the job declares some, which MyJob does not.
        /// </summary>
        private void Job_JobCompleted(RunResult runResult)
        {
            Environment.ExitCode = Convert.ToInt32(CompiledJob.ExitCode);
            if (runResult.RunStatus == RunStatus.Failed)
            {
                Console.Error.Write("Error in action " + runResult.FailedAction + ": " + runResult.ErrorMessage);
            }

            if (myJob.PersistentVariableNames.Length > 0)
            {
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".config"), new SerializedVariablesCollection(myJob.JobVariables, myJob.PersistentVariableNames, myJob.EncryptPersistent).CollectionInXml);
            }
        }

        private void Job_DisplayNotification(string message)
        {
            // Job notifications, such as the skip messages, are written to standard output.
            Console.Out.WriteLine(message);
        }

        private void Job_RequestSettings(SettingsForRunningJob eventArgs, SettingsGroup settingsGroup)
        {
            
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            myJob = new MyJob();
            // Arguments and handlers are set before Execute, because Execute runs synchronously
            // and raises completion from inside the call.
            CompiledJob.CommandLineArguments = new List<string>(_CommandLineArguments);
            myJob.JobCompleted += new JobCompletedEventHandler(Job_JobCompleted);
            myJob.RequestSettings += new RequestSettingsEventHandler(Job_RequestSettings);
            myJob.DisplayNotification += new DisplayNotificationEventHandler(Job_DisplayNotification);
            CompiledJob.RawDate1 = "RUNTIME_KEY_PLACEHOLDER";
            myJob.LoadPersistentVariablesForCompiledJobs();
            myJob.Execute();
            // Closing the form after Execute returns ends Application.Run in Main, so the process
            // exits with the code set in Job_JobCompleted.
            this.Close();
        }
    }
}
