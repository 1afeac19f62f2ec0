// Stand-in for Caliburn.Micro's IWindowManager (platform part; not served, only
// Caliburn.Micro.Core is). Only the member the program calls.
namespace Caliburn.Micro
{
    using System.Collections.Generic;

    public interface IWindowManager
    {
        /// <summary>
        /// Shows the view of rootModel in a non-modal window. settings are set on the window's
        /// properties by name.
        /// </summary>
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
