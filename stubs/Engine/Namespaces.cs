// Stand-in for the interaction platform namespaces that the tray imports without using any type of them
// (Tobii.EyeX.Interaction.Core.Settings.Settings, .Core.TraceConfig, .Core.Diagnostics,
// Tobii.EyeX.Interaction.Settings.Framework).
// A namespace exists only when a type is in it, so each holds one internal marker and nothing else.
namespace Tobii.EyeX.Interaction.Core.Settings.Settings
{
    internal static class NamespaceMarker
    {
    }
}

namespace Tobii.EyeX.Interaction.Core.TraceConfig
{
    internal static class NamespaceMarker
    {
    }
}

namespace Tobii.EyeX.Interaction.Core.Diagnostics
{
    internal static class NamespaceMarker
    {
    }
}

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    internal static class NamespaceMarker
    {
    }
}
