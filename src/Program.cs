/*
 * Starts the compiled job inside a Windows Forms application. Before that, it loads every embedded
 * resource as an assembly and adds a resolver that answers by simple name from the assemblies
 * already in the domain.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace WinAutomation.Actions.Runtime
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The resources are loaded first because the resolver below only searches assemblies
            // already loaded and never reads resources itself.
            LoadAssembliesFromResources(); //load the C# runtime libraries
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateForm(args));
        }

        // Mono loads the types of Form1's fields, and so the runtime, when it compiles a method that
        // creates a Form1. Creating it here, compiled only once the resources are loaded, keeps
        // that load behind them.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Form CreateForm(string[] args)
        {
            return new Form1(args);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only the simple name is compared, the text before the first comma, as in A.B
                // taken from "A.B, Version=..., Culture=neutral", or the whole name when it has
                // none. Any loaded assembly with that name matches whatever its version, and
                // returning null leaves the load failure standing.
                if (args.Name.Split(',')[0] == assembly.GetName().Name)
                {
                    return assembly;
                }
            }

            return null;
        }

        private static void LoadAssembliesFromResources()
        {
            // Every manifest resource is treated as an assembly image. Its bytes are read with one
            // Read call and loaded from memory.
            foreach (string assemblyResource in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                Stream assemblyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyResource);
                assemblyStream.Position = 0;
                byte[] assemblyData = new byte[assemblyStream.Length];
                assemblyStream.Read(assemblyData, 0, assemblyData.Length);
                Assembly.Load(assemblyData);
            }
        }

        private static Assembly CurrentDomain_AssemblyResolveFromResource(object sender, ResolveEventArgs args)
        {
            // The resource name is built from the simple name, so a request for A.B looks for the
            // resource A.B.dll.
            string assemblyName = string.Format("{0}.dll", args.Name.Split(',')[0]);
            Stream assemblyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName);
            assemblyStream.Position = 0;
            byte[] assemblyData = new byte[assemblyStream.Length];
            assemblyStream.Read(assemblyData, 0, assemblyData.Length);
            return Assembly.Load(assemblyData);
        }
    }
}
