/*
 * Stand-in: a small working replacement for the job runtime that the compiled job is built
 * against, which can't be had. It holds only what src/ calls: the job base class with its
 * events, step reporting and persistent variables, the run result, and the action exception.
 * It can verify no runtime key: a job that carries one is refused at its first step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using WinAutomation.Shared.Interface;
using WinAutomation.Shared.Runtime;
using WinAutomation.Shared.Runtime.Variants;

namespace WinAutomation.Shared.Interface
{
    /// <summary>A failed action or runtime check; ID 0 with no message is a clean End Job.</summary>
    public class ActionException : Exception
    {
        public ActionException(int id, string message, Exception inner = null) : base(message, inner)
        {
            ID = id;
        }

        public int ID { get; }
    }
}

namespace WinAutomation.Shared.Runtime
{
    public delegate void JobCompletedEventHandler(RunResult runResult);
    public delegate void RequestSettingsEventHandler(SettingsForRunningJob eventArgs, SettingsGroup settingsGroup);
    public delegate void DisplayNotificationEventHandler(string message);

    /// <summary>Only passed through: nothing here asks for settings.</summary>
    public class SettingsForRunningJob { }

    public class SettingsGroup { }

    public enum RunStatus { Succeeded, Failed }

    public class RunResult
    {
        public RunStatus RunStatus { get; set; }
        public string FailedAction { get; set; }
        public string ErrorMessage { get; set; }
    }

    public abstract class CompiledJob
    {
        public static List<string> CommandLineArguments = new List<string>();
        /// <summary>The compiled job's runtime key. This runtime verifies none: any key is refused.</summary>
        public static string RawDate1;
        /// <summary>The status passed by the last End Job.</summary>
        public static object ExitCode = 0m;

        protected Dictionary<string, Variant> _Variables = new Dictionary<string, Variant>();
        protected string[] _PersistentVariableNames = new string[0];
        protected bool _EncryptPersistent;
        protected int _PlaybackSpeed;

        private readonly Dictionary<string, string> persistedValues = new Dictionary<string, string>();
        private string enteredAction;

        public event JobCompletedEventHandler JobCompleted;
#pragma warning disable 67 // raised by no action here
        public event RequestSettingsEventHandler RequestSettings;
#pragma warning restore 67
        public event DisplayNotificationEventHandler DisplayNotification;

        public Dictionary<string, Variant> JobVariables => _Variables;
        public string[] PersistentVariableNames => _PersistentVariableNames;
        public bool EncryptPersistent => _EncryptPersistent;

        public abstract void Execute();

        protected void OnEnteringStep(int stepId, string actionName, bool isWaitAction)
        {
            enteredAction = actionName;
            if (!string.IsNullOrEmpty(RawDate1))
            {
                throw new ActionException(1, "The runtime key is not valid.");
            }
        }

        protected void OnDisplayNotification(string message)
        {
            DisplayNotification?.Invoke(message);
        }

        protected void OnJobCompleted(int exceptionId, string message, string flowName, int stepId, Exception inner)
        {
            var result = new RunResult();
            if (exceptionId != 0)
            {
                result.RunStatus = RunStatus.Failed;
                result.FailedAction = "#" + stepId + " '" + enteredAction + "' in " + flowName;
                result.ErrorMessage = message;
            }
            JobCompleted?.Invoke(result);
        }

        /// <summary>Reads the values that Form1 saved beside the executable, if any.</summary>
        public void LoadPersistentVariablesForCompiledJobs()
        {
            string exe = Assembly.GetEntryAssembly()?.Location;
            if (string.IsNullOrEmpty(exe))
            {
                return;
            }
            string path = Path.Combine(Path.GetDirectoryName(exe), Path.GetFileNameWithoutExtension(exe) + ".config");
            if (File.Exists(path))
            {
                foreach (XElement variable in XDocument.Load(path).Root.Elements())
                {
                    persistedValues[(string)variable.Attribute("Name")] = variable.Value;
                }
            }
        }

        protected void UpdateVariablesWithPersistentValues()
        {
            foreach (string name in _PersistentVariableNames)
            {
                if (persistedValues.TryGetValue(name, out string text))
                {
                    _Variables[name] = _Variables[name] is NumericVariant
                        ? new NumericVariant(decimal.Parse(text, CultureInfo.InvariantCulture))
                        : (Variant)new TextVariant(text);
                }
            }
        }
    }

    /// <summary>The persistent variables as XML, in plain text.</summary>
    public class SerializedVariablesCollection
    {
        public SerializedVariablesCollection(Dictionary<string, Variant> variables, string[] names, bool encrypt)
        {
            CollectionInXml = new XElement("Variables", names.Select(name =>
                new XElement("Variable", new XAttribute("Name", name), (string)variables[name]))).ToString();
        }

        public string CollectionInXml { get; }
    }
}

namespace WinAutomation.Actions.Runtime
{
    public static class ActionRuntimeBase
    {
        /// <summary>The job whose actions are running.</summary>
        public static CompiledJob Job { get; set; }
    }
}
