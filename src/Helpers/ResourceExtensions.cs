/*
 * Prefixes a relative path so it names a resource inside the ControlSoftware.WPF assembly.
 */
using System;

namespace ControlSoftware.WPF.Helpers
{
    public static class ResourceExtensions
    {
        public static String ToResource(this String path)
        {
            return String.Format("/ControlSoftware.WPF;component/{0}", path);
        }
    }
}
