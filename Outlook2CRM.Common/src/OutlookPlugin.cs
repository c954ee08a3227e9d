/*
 * Defines what an Outlook plugin must expose: a lost-application event, the Outlook application,
 * and a ControlContainers holding the ribbon groups it works with. Initialize takes both the
 * containers and the application together. ControlContainers also tracks whether its groups were
 * filled, and picks hidden controls out of a group.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;

namespace Outlook2CRM.Common
{
    public interface OutlookPlugin
    {
        #region Events

        event EventHandler OutlookApplicationLost;

        #endregion

        #region Properties
        
        ControlContainers Containers { get; set; }
        Outlook.Application Application { get; set; }

        #endregion

        void Initialize(ControlContainers Controls, Microsoft.Office.Interop.Outlook.Application application);
    }

    public class ControlContainers
    {
        #region Ribbon Containers

        public RibbonGroup CalendarGroup { get; set; }
        public RibbonGroup ContactsGroup { get; set; }
        public RibbonGroup MailsGroup { get; set; }
        public RibbonGroup NotesGroup { get; set; }
        public RibbonGroup TasksGroup { get; set; }
        public RibbonGroup MailReadGroup { get; set; }
        public RibbonGroup CalendarItemGroup { get; set; }
        public RibbonGroup ContactItemGroup { get; set; }
        public RibbonGroup TaskItemGroup { get; set; }
        
        #endregion

        #region Properties

        /// <summary>
        /// We need this because the ribbon in outlook most of the times has
        /// visible=false on the ControlContainers and is this class the one 
        /// that knows if a folder should be read or not. If the folders have not
        /// been read there will be double reading.
        /// </summary>
        public Boolean ControlContainersLoaded { get; set; }

        #endregion

        /// <summary>
        /// Leaves every group null and ControlContainersLoaded false, so any caller using this form
        /// must set the groups and the flag itself.
        /// </summary>
        public ControlContainers() { }

        public ControlContainers(RibbonGroup calendarGroup, RibbonGroup contactsGroup, RibbonGroup mailsGroup, RibbonGroup notesGroup,
                                 RibbonGroup tasksGroup, RibbonGroup mailReadGroup, RibbonGroup calendarItemGroup, 
                                 RibbonGroup contactItemGroup, RibbonGroup taskItemGroup)
        {
            CalendarGroup = calendarGroup;
            ContactsGroup = contactsGroup;
            MailsGroup = mailsGroup;
            NotesGroup = notesGroup;
            TasksGroup = tasksGroup;
            MailReadGroup = mailReadGroup;
            CalendarItemGroup = calendarItemGroup;
            ContactItemGroup = contactItemGroup;
            TaskItemGroup = taskItemGroup;
            // Only this constructor sets the flag, and it sets it even when some of the passed
            // groups are null.
            ControlContainersLoaded = true;
        }

        /// <summary>
        /// Scans Items in order and returns the first control whose Visible is false; for a group
        /// holding visible A, then hidden B and C, it returns B. A null group, an empty group or a
        /// group whose controls are all visible yields null.
        /// </summary>
        public RibbonControl GetControl(RibbonGroup Source)
        {
            if (Source == null)
                return null;
            foreach (RibbonControl item in Source.Items)
                if (!item.Visible) return item;
            return null;
        }
    }
}
