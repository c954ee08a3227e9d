/*
 * Unit tests for two helpers. The first is ControlContainers.GetControl, which must give the first
 * control in a group whose Visible is false, or null for a null group or a group with none. The
 * second is the registry-backed Settings, where a written value reads back and a name never set
 * reads as an empty string.
 */
using Microsoft.Office.Tools.Ribbon;
using Outlook2CRM.Common;
using Outlook2CRMPlugin;
using Xunit;

namespace Outlook2CRM.Tests
{
    public class ControlContainersTests
    {
        [Fact]
        public void GetControl_GivesTheFirstHiddenControlInItemsOrder()
        {
            RibbonGroup group = new RibbonGroup();
            RibbonControl shown = new RibbonControl { Visible = true };
            RibbonControl first = new RibbonControl();
            group.Items.Add(shown);
            group.Items.Add(first);
            group.Items.Add(new RibbonControl());

            // The visible control at index 0 is passed over, and of the two hidden ones the
            // earlier is returned.
            Assert.Same(first, new ControlContainers().GetControl(group));
        }

        [Fact]
        public void GetControl_GivesNullForANullGroupOrOneWithNothingHidden()
        {
            RibbonGroup group = new RibbonGroup();
            group.Items.Add(new RibbonControl { Visible = true });

            Assert.Null(new ControlContainers().GetControl(null));
            Assert.Null(new ControlContainers().GetControl(group));
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void AValueWrittenIsReadBackAndAnUnsetNameReadsEmpty()
        {
            Assert.True(Settings.SetSetting("tests.value", "sandkasse"));

            Assert.Equal("sandkasse", Settings.GetSetting("tests.value"));
            Assert.Equal("", Settings.GetSetting("tests.never-set"));
        }
    }
}
