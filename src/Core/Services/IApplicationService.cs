using System;

namespace ControlSoftware.Core.Services
{
    public interface IApplicationService
    {
        Version GetApplicationVersion();

        bool IsDebug { get; }
    }
}
