using System;

namespace LormeDor.Front.DrariLin
{
    /// <summary>
    /// A setting, or a limit that the settings give, stops the plug-in's work.
    /// </summary>
    public class PluginSettingsException : Exception
    {
        public PluginSettingsException(string message) : base(message)
        {
        }
    }
}
