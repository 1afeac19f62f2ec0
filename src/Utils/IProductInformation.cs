/*
 * Read-only product query with one flag, LiteSoftwareInstalled, for callers that need to know
 * which software is present.
 */
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Core.TraceConfig;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Foundation;
 
namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public interface IProductInformation
    {
        bool LiteSoftwareInstalled { get; }
   }
}
