/*
 * Answers two application queries: the version of the entry assembly that started the process, and
 * a debug flag.
 */
using ControlSoftware.Core;
using ControlSoftware.Core.Services;
using System;
using System.IO;
using System.Reflection;

namespace ControlSoftware.WPF.Services
{
    public class ApplicationService : IApplicationService
    {
        public Version GetApplicationVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version;
        }

        public bool IsDebug
        {
            get
            {
                // True only while this marker file exists; the disk is checked again on every
                // read.
                return File.Exists(@"c:\c2.dev");
            }
        }
    }
}
