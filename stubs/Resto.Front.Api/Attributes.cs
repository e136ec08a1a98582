// Stand-in for the front program's plug-in API (Resto.Front.Api): only the members that the plug-in calls.
using System;

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// Holds the licence module id of the plug-in. The stand-in checks no licence.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}
