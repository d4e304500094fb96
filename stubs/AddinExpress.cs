// Stand-in for Add-in Express (AddinExpress.MSO, AddinExpress.OL), the framework through which Outlook loads
// the add-in, which no registry serves here. A plain stand-in: the components with the members that
// AddinModule sets, and what the stand-in Outlook host (stubs/OutlookHost) needs to raise their events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

    public delegate void ADXClick_EventHandler(object sender);

    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public enum ADXOfficeHostApp { ohaOutlook = 0x200 }

    public enum ADXMsoButtonStyle { msoButtonIconAndCaption = 3 }

    public enum ADXRibbons { msrOutlookExplorer = 0x4000 }

    public enum ADXRibbonXControlSize { RibbonControlSizeLarge = 1 }

    public interface IRibbonControl
    {
    }

    public class ADXAddinModule : Component
    {
        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        public object HostApplication { get; private set; }

        public int HostMajorVersion { get; private set; }

        public string AddinName { get; set; }

        public bool HandleShortcuts { get; set; }

        public ImageList Images { get; set; }

        public bool RegisterForAllUsers { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinInitialize;

        public virtual IContainer GetContainer()
        {
            return null;
        }

        public virtual void UninstallControls()
        {
        }

        // COM registration writes the registry keys through which Outlook finds the add-in: nothing to do here.
        protected static void ADXRegister(Type t)
        {
        }

        protected static void ADXUnregister(Type t)
        {
        }

        // Outlook connects the add-in as it loads it.
        public void Connect(object hostApplication, int hostMajorVersion)
        {
            HostApplication = hostApplication;
            HostMajorVersion = hostMajorVersion;
            AddinInitialize?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container.Add(this);
        }

        public event ADXOlExplorer_EventHandler ExplorerSelectionChange;

        public void RaiseExplorerSelectionChange(object explorer)
        {
            ExplorerSelectionChange?.Invoke(this, explorer);
        }
    }

    public class ADXControl : Component
    {
        public ADXControl(IContainer container)
        {
            container.Add(this);
        }

        public string Caption { get; set; }

        public List<ADXControl> Controls { get; } = new List<ADXControl>();

        public bool Temporary { get; set; }

        public int UpdateCounter { get; set; }

        public string ControlTag { get; set; }

        public int Image { get; set; }

        public ImageList ImageList { get; set; }

        public Color ImageTransparentColor { get; set; }
    }

    public class ADXCommandBar : ADXControl
    {
        public ADXCommandBar(IContainer container) : base(container)
        {
        }

        public string CommandBarName { get; set; }

        public string CommandBarTag { get; set; }

        public bool UseForRibbon { get; set; }
    }

    public class ADXOlExplorerCommandBar : ADXCommandBar
    {
        public ADXOlExplorerCommandBar(IContainer container) : base(container)
        {
        }
    }

    public class ADXOlExplorerMainMenu : ADXCommandBar
    {
        public ADXOlExplorerMainMenu(IContainer container) : base(container)
        {
        }
    }

    public class ADXContextMenu : ADXCommandBar
    {
        public ADXContextMenu(IContainer container) : base(container)
        {
        }

        public ADXOfficeHostApp SupportedApp { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; }
    }

    public class ADXCommandBarPopup : ADXControl
    {
        public ADXCommandBarPopup(IContainer container) : base(container)
        {
        }

        public int Id { get; set; }
    }

    public class ADXCommandBarButton : ADXControl
    {
        public ADXCommandBarButton(IContainer container) : base(container)
        {
        }

        public int BeforeID { get; set; }

        public ADXMsoButtonStyle Style { get; set; }

        public event ADXClick_EventHandler Click;

        public void RaiseClick()
        {
            Click?.Invoke(this);
        }
    }

    public class ADXRibbonControl : ADXControl
    {
        public ADXRibbonControl(IContainer container) : base(container)
        {
        }

        public string Id { get; set; }

        public ADXRibbons Ribbons { get; set; }
    }

    public class ADXRibbonTab : ADXRibbonControl
    {
        public ADXRibbonTab(IContainer container) : base(container)
        {
        }

        public string IdMso { get; set; }
    }

    public class ADXRibbonGroup : ADXRibbonControl
    {
        public ADXRibbonGroup(IContainer container) : base(container)
        {
        }
    }

    public class ADXRibbonButton : ADXRibbonControl, IRibbonControl
    {
        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        public ADXRibbonXControlSize Size { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        public void RaiseClick()
        {
            OnClick?.Invoke(this, this, false);
        }
    }
}

namespace AddinExpress.OL
{
    using AddinExpress.MSO;

    public enum ADXOlCachingStrategy { JustAdded_StandardFormClass }

    [Flags]
    public enum ADXOlExplorerAllowedDropRegions
    {
        folders = 1, favoritesFolder = 2, favoritesItems = 4, activeFolderGrid = 8, activeFolderCards = 16, favoritesFolderGrid = 32, favoritesFolderCards = 64,
        catItems = 128, priorityItems = 256, folderPane = 512, advancedSearch = 1024, instantSearch = 2048, shortcutsPane = 4096
    }

    [Flags]
    public enum ADXOlExplorerItemTypes
    {
        fltRegularItems = 1, fltMixedItems = 2, fltMailItems = 4, fltPostItems = 8, fltDocuments = 16, fltReportItems = 32,
        fltAppointmentItems = 64, fltMeetingItems = 128, fltOtherForms = 256
    }

    [Flags]
    public enum ADXOlExplorerLayout { Show = 1, ShowOnSingleSelectionOnly = 2, DockToRightWithCommandBar = 4, AllModules = 8 }

    [Flags]
    public enum ADXOlInspectorAllowedDropRegions { activeFolder = 1, folders = 2, catList = 4, priorityList = 8, item = 16 }

    public enum ADXOlInspectorLayout { DockToRightWithCommandBar = 4 }

    public class ADXOlForm : Form
    {
    }

    public class ADXOlFormsCollectionItem : Component
    {
        public ADXOlFormsCollectionItem(IContainer container)
        {
            container.Add(this);
        }

        public bool AlwaysShowHeader { get; set; }

        public ADXOlCachingStrategy Cached { get; set; }

        public ADXOlExplorerAllowedDropRegions ExplorerAllowedDropRegions { get; set; }

        public ADXOlExplorerItemTypes ExplorerItemTypes { get; set; }

        public ADXOlExplorerLayout ExplorerLayout { get; set; }

        public string FormClassName { get; set; }

        public ADXOlInspectorAllowedDropRegions InspectorAllowedDropRegions { get; set; }

        public ADXOlInspectorLayout InspectorLayout { get; set; }

        public bool IsDragDropAllowed { get; set; }

        public bool UseOfficeThemeForBackground { get; set; }
    }

    public class ADXOlFormsManager : Component
    {
        private ADXAddinModule _owner;

        public ADXOlFormsManager(IContainer container)
        {
            container.Add(this);
        }

        public List<ADXOlFormsCollectionItem> Items { get; } = new List<ADXOlFormsCollectionItem>();

        public void SetOwner(ADXAddinModule owner)
        {
            _owner = owner;
        }

        // Makes the form of each item for an explorer that the host shows.
        public List<ADXOlForm> CreateExplorerForms()
        {
            // Each item yields exactly one form, built from the type its FormClassName names in
            // the owner's assembly (an unknown name throws); layout, item types, drop regions and
            // caching are ignored here, whereas in Add-in Express these settings decide where and
            // whether a form shows.
            return Items.Select(item => (ADXOlForm)Activator.CreateInstance(_owner.GetType().Assembly.GetType(item.FormClassName, true))).ToList();
        }
    }
}
