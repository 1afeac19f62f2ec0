/*
 * Turns a request object into a single string package.
 */
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.TobiiBackend
{
    public interface IPackager
    {
        string GeneratePackageFrom(RequestBase objectToPackage);
    }
}
