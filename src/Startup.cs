/*
 * Entry point that prepares the process before handing control to the WPF App. It hooks
 * unhandled-exception events that write each failure to a log file under the local application
 * data folder. It refuses to start when the registry shows an older .NET Framework. It also
 * installs an assembly resolver that loads dependencies embedded as resources in the executable.
 * The order matters: logging hooks come first, then the version gate, then the resolver, and only
 * then App.Main.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using ControlSoftware.Core;
using Microsoft.Win32;

namespace ControlSoftware.WPF
{
    public class Startup
    {
        [STAThread]
        public static void Main()
        {
            //Control Unhandled Exceptions
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Catches exceptions raised on Windows Forms message loops, such as the one behind the
            // MessageBox used in the version check.
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;

            // Returns before App.Main, so no window is ever created on an old framework.
            if (!IsFrameworkVersionOk())
                return;
            // Added before App.Main so that assemblies referenced by App, and not present on disk,
            // can be found among the embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            App.Main();
        }

        /// <summary>
        /// Handle exceptions within the UI thread
        /// </summary>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            LogToFile(e.Exception);
        }

        /// <summary>
        /// Handle exceptions outside the UI thread
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogToFile(e.ExceptionObject as Exception);
        }

        static void LogToFile(Exception e)
        {
            WriteLogMessage(e);
            // An AggregateException is logged once itself and then once per leaf. Flatten lifts
            // nested aggregates, so agg(A, agg(B, C)) produces four entries: the outer one, then
            // A, B and C.
            if (e is AggregateException)
            {
                AggregateException agg = e as AggregateException;
                agg = agg.Flatten();
                foreach (Exception ex in agg.InnerExceptions)
                {
                    WriteLogMessage(ex);
                }
            }
        }

        private static void WriteLogMessage(Exception e)
        {
            // Each entry is a millisecond-plus timestamp, the message and the stack trace, with
            // "\n\r" pairs as separators, so entries appended one after another stay apart.
            var msg = String.Format("{0} {1}\n\r{2}\n\r\n\r", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), e.Message, e.StackTrace);

            var folderName = "CORIOcontrol";
            var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), folderName);

            // Creating the folder on first use lets the append below succeed on a fresh profile.
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);


            File.AppendAllText(Path.Combine(folderPath, "CORIOcontrolError.log"), msg);
        }

        /// <summary>
        /// http://www.codeproject.com/Tips/1032388/Merge-External-Assemblies-into-an-Executable
        /// </summary>
        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Debug.WriteLine("OnResolveAssembly ************" + args.Name);
            // Retargetable names are loaded through the normal loader by name rather than from
            // resources.
            if (args.Name.EndsWith("Retargetable=Yes"))
            {
                return Assembly.Load(new AssemblyName(args.Name));
            }

            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            var manifestResourceNames = executingAssembly.GetManifestResourceNames();
            AssemblyName assemblyName = new AssemblyName(args.Name);
            String strTempAssmbPath = assemblyName.Name + ".dll";
            // Satellite assemblies are looked up under a culture prefix. For example,
            // "Foo.resources" with culture "de" becomes the resource "de\Foo.resources.dll".
            if (!assemblyName.CultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                strTempAssmbPath = String.Format("{0}\\{1}", assemblyName.CultureInfo, strTempAssmbPath);
            }

            using (Stream tempStream = executingAssembly.GetManifestResourceStream(strTempAssmbPath))
            {
                // Returning null lets the runtime continue its own failure handling for names that
                // have no embedded copy.
                if (tempStream == null)
                    return null;
                byte[] arrAssmbBytes = new byte[tempStream.Length];
                tempStream.Read(arrAssmbBytes, 0, arrAssmbBytes.Length);
                return Assembly.Load(arrAssmbBytes);
            }
        }

        private static bool IsFrameworkVersionOk()
        {
            int releaseKey = 0;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full"))
                {
                    // Any failure here, including a missing key, leaves releaseKey at 0.
                    releaseKey = (int)key.GetValue("Release");
                }
            }
            catch
            {
                //If the registry key isn't found it means means that the installed version is below 4.5
                //(released on 2012), and so we can assume directly that the framework is invalid.
            }

            // A releaseKey of 0 (no key) or any Release value below this threshold shows the
            // update message.
            if (releaseKey < 378675)
            {
                System.Windows.Forms.MessageBox.Show("The currently installed Microsoft .NET Framework requires updating.\n\nPlease install updates from Microsoft\nor apply your Windows Update and try again.\n\nRequired: 4.5.1 or above", "Microsoft .NET Framework Update Required");
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
