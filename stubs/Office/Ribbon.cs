// Stands in for Outlook's ribbon runtime (the host program), with only the members the plug-in calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonControl
    {
        public bool Visible { get; set; }
    }

    public class RibbonButton : RibbonControl
    {
        public string Label { get; set; }
        public event EventHandler Click;

        /// <summary>
        /// The ribbon's side: raises Click as a press of the button does.
        /// </summary>
        public void PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class RibbonGroup
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }
}
