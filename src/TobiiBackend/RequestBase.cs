/*
 * Base for request objects, carrying only a settable target Uri string.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TobiiBackend
{
    public class RequestBase
    {
        public string Uri { get; set; }
    }
}
