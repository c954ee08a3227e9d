// Stands in for Outlook's ribbon runtime (the host program), with only the members the plug-in calls.
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonControl
    {
        public bool Visible { get; set; }
    }

    public class RibbonGroup
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }
}
