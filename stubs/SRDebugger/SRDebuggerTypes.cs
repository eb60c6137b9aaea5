// Stand-in for the parts of SRDebugger and SRF that the project's SRDebugger service interfaces name but don't
// define: the service attributes, the settings, manager and console services, and the data types they mention.
using System;

namespace SRF.Service
{
    // Marks an interface as an SRDebugger service.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class ServiceAttribute : Attribute
    {
        public ServiceAttribute(Type serviceType, bool createOnDemand = false)
        {
            ServiceType = serviceType;
            CreateOnDemand = createOnDemand;
        }

        public Type ServiceType { get; private set; }
        public bool CreateOnDemand { get; private set; }
    }

    // A service that must exist before the marked one.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class RequireServiceAttribute : Attribute
    {
        public RequireServiceAttribute(Type serviceType) { ServiceType = serviceType; }
        public Type ServiceType { get; private set; }
    }

    // A ScriptableObject (by resource path) that must be loaded before the marked service.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class RequireScriptableObjectAttribute : Attribute
    {
        public RequireScriptableObjectAttribute(string path) { Path = path; }
        public string Path { get; private set; }
    }
}

namespace SRDebugger.Services
{
    public interface IPersistantSettingsService { }
    public interface IManagerService { }
    public interface IConsoleService { }
}

namespace SRDebugger
{
    public enum PinAlignment { TopLeft, TopRight, BottomLeft, BottomRight, CenterLeft, CenterRight, TopCenter, BottomCenter }

    public class InfoEntry
    {
        public string Title { get; set; }
        public object Value { get; set; }
    }

    public class CircularBuffer<T>
    {
    }

    public class BugReport
    {
    }
}

namespace SRDebugger.Internal
{
    public class OptionDefinition
    {
    }
}
