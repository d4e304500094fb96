/*
 * Hosts the add-in inside Outlook. It registers with COM, builds the command bars, context menu
 * and ribbon button, and docks a side-panel form in explorer and inspector windows. When the
 * explorer selection changes, or a user clicks one of the add buttons, GetData turns the first
 * selected mail or post item into an OutlookJson. That result goes to subscribers of
 * MailItemSelected or AddMailItem. At startup it points the controller's OpenMail callback at
 * FindEmail, listens for item IDs delivered through ProcessConnectivity and starts the
 * update-check loop. The logout menu item only raises Logout.
 */
#region Usings

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using AppLimit.NetSparkle;
using OutlookPriderix.Forms;
using WindowsPriderix;
using WindowsPriderix.Services;
using WindowsPriderix.Services.Contracts;
using Application = System.Windows.Forms.Application;
using Outlook = Microsoft.Office.Interop.Outlook;

#endregion

namespace OutlookPriderix
{
    [ProgId("OutlookPriderixADX.AddinModule")]
    [Guid("F8AFFF76-69D5-49B0-963B-513EC44B2107")]    
    public class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Visual styles are enabled before InitializeComponent so that the controls and forms
        /// created afterwards use them.
        /// </summary>
        public AddinModule()
        {
            Application.EnableVisualStyles();
            InitializeComponent();
        }

        private ImageList smallImages;
        private ADXOlFormsManager adxOlFormsManager;
        private ADXOlFormsCollectionItem adxOlFormsCollectionItem;
        private ADXOutlookAppEvents adxOutlookEvents;
        private ADXOlExplorerCommandBar priderixCommandBar;
        private ADXCommandBarButton addPriderixButton;
        private ADXOlExplorerMainMenu priderixMainMenu;
        private ADXCommandBarButton aboutPriderix;
        private ADXCommandBarPopup adxCommandBarPopup1;
        private ADXContextMenu adxContextMenu;
        private ADXCommandBarButton adxCommandBarButton1;
        private ADXRibbonTab adxTabMail;
        private ADXRibbonGroup adxRibbonGroup1;
        private ADXRibbonButton adxAddPriderixButton;
        private ImageList bigImages;
        private ADXCommandBarButton adxLogoutCommandBarButton;
        private IContainer components;
        /// <summary>
        /// Backing delegate for MailItemSelected; it is null while nobody subscribes, which is why
        /// every raise checks it first.
        /// </summary>
        private Action<OutlookJson> _mailItemSelected;
        private Action<OutlookJson> _addMailItem;
        /// <summary>
        /// Stays null if getting or starting the connection failed in AddinInitialize, because that
        /// failure is swallowed there.
        /// </summary>
        private ProcessConnectivity _conn;
        /// <summary>
        /// Created and started once, in AddinInitialize.
        /// </summary>
        private Sparkle _sparkle;

        /// <summary>
        /// Every component is built into the shared components container, so GetContainer returns
        /// the same set. The toolbar button and the context-menu button share
        /// cbAddToPriderixButton_Click, and the ribbon button reaches the same
        /// ProcessAddSelectedMailItem path through its own handler. The docked form is located only
        /// by the FormClassName string, so that string must match the form's full type name.
        /// </summary>
        private void InitializeComponent() 
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.smallImages = new System.Windows.Forms.ImageList(this.components);
            this.adxOlFormsManager = new AddinExpress.OL.ADXOlFormsManager(this.components);
            this.adxOlFormsCollectionItem = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.priderixCommandBar = new AddinExpress.MSO.ADXOlExplorerCommandBar(this.components);
            this.addPriderixButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.priderixMainMenu = new AddinExpress.MSO.ADXOlExplorerMainMenu(this.components);
            this.adxCommandBarPopup1 = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.aboutPriderix = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxLogoutCommandBarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.adxCommandBarButton1 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxTabMail = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxAddPriderixButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.bigImages = new System.Windows.Forms.ImageList(this.components);
            // 
            // smallImages
            // 
            this.smallImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("smallImages.ImageStream")));
            this.smallImages.TransparentColor = System.Drawing.Color.Transparent;
            this.smallImages.Images.SetKeyName(0, "priderix_16.gif");
            this.smallImages.Images.SetKeyName(1, "priderix_16_mask.gif");
            // 
            // adxOlFormsManager
            // 
            this.adxOlFormsManager.Items.Add(this.adxOlFormsCollectionItem);
            this.adxOlFormsManager.SetOwner(this);
            // 
            // adxOlFormsCollectionItem
            // 
            this.adxOlFormsCollectionItem.AlwaysShowHeader = true;
            this.adxOlFormsCollectionItem.Cached = AddinExpress.OL.ADXOlCachingStrategy.JustAdded_StandardFormClass;
            this.adxOlFormsCollectionItem.ExplorerAllowedDropRegions = ((AddinExpress.OL.ADXOlExplorerAllowedDropRegions)(((((((((((((AddinExpress.OL.ADXOlExplorerAllowedDropRegions.folders | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.favoritesFolder) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.favoritesItems) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.activeFolderGrid) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.activeFolderCards) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.favoritesFolderGrid) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.favoritesFolderCards) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.catItems) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.priorityItems) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.folderPane) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.advancedSearch) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.instantSearch) 
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.shortcutsPane)));
            this.adxOlFormsCollectionItem.ExplorerItemTypes = ((AddinExpress.OL.ADXOlExplorerItemTypes)(((((((((AddinExpress.OL.ADXOlExplorerItemTypes.fltRegularItems | AddinExpress.OL.ADXOlExplorerItemTypes.fltMixedItems) 
            | AddinExpress.OL.ADXOlExplorerItemTypes.fltMailItems) 
            | AddinExpress.OL.ADXOlExplorerItemTypes.fltPostItems) 
            | AddinExpress.OL.ADXOlExplorerItemTypes.fltDocuments) 
            | AddinExpress.OL.ADXOlExplorerItemTypes.fltReportItems) 
            | AddinExpress.OL.ADXOlExplorerItemTypes.fltAppointmentItems) 
            | AddinExpress.OL.ADXOlExplorerItemTypes.fltMeetingItems) 
            | AddinExpress.OL.ADXOlExplorerItemTypes.fltOtherForms)));
            this.adxOlFormsCollectionItem.ExplorerLayout = ((AddinExpress.OL.ADXOlExplorerLayout)((((AddinExpress.OL.ADXOlExplorerLayout.Show | AddinExpress.OL.ADXOlExplorerLayout.ShowOnSingleSelectionOnly) 
            | AddinExpress.OL.ADXOlExplorerLayout.DockToRightWithCommandBar) 
            | AddinExpress.OL.ADXOlExplorerLayout.AllModules)));
            this.adxOlFormsCollectionItem.FormClassName = "OutlookPriderix.MainForm";
            this.adxOlFormsCollectionItem.InspectorAllowedDropRegions = ((AddinExpress.OL.ADXOlInspectorAllowedDropRegions)(((((AddinExpress.OL.ADXOlInspectorAllowedDropRegions.activeFolder | AddinExpress.OL.ADXOlInspectorAllowedDropRegions.folders) 
            | AddinExpress.OL.ADXOlInspectorAllowedDropRegions.catList) 
            | AddinExpress.OL.ADXOlInspectorAllowedDropRegions.priorityList) 
            | AddinExpress.OL.ADXOlInspectorAllowedDropRegions.item)));
            this.adxOlFormsCollectionItem.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.DockToRightWithCommandBar;
            this.adxOlFormsCollectionItem.IsDragDropAllowed = true;
            this.adxOlFormsCollectionItem.UseOfficeThemeForBackground = true;
            // 
            // adxOutlookEvents
            // 
            this.adxOutlookEvents.ExplorerSelectionChange += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.adxOutlookEvents_ExplorerSelectionChange);
            // 
            // priderixCommandBar
            // 
            resources.ApplyResources(this.priderixCommandBar, "priderixCommandBar");
            this.priderixCommandBar.CommandBarTag = "17ee7678-319d-4034-a888-4f79b3258edd";
            this.priderixCommandBar.Controls.Add(this.addPriderixButton);
            this.priderixCommandBar.Temporary = true;
            this.priderixCommandBar.UpdateCounter = 10;
            // 
            // addPriderixButton
            // 
            resources.ApplyResources(this.addPriderixButton, "addPriderixButton");
            this.addPriderixButton.ControlTag = "fd4268fb-58c2-4dd0-b1f0-29ed524028f7";
            this.addPriderixButton.Image = 0;
            this.addPriderixButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.addPriderixButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.addPriderixButton.Temporary = true;
            this.addPriderixButton.UpdateCounter = 7;
            this.addPriderixButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.cbAddToPriderixButton_Click);
            // 
            // priderixMainMenu
            // 
            resources.ApplyResources(this.priderixMainMenu, "priderixMainMenu");
            this.priderixMainMenu.CommandBarTag = "41a16497-9ebd-42d7-8996-ca09861e3e29";
            this.priderixMainMenu.Controls.Add(this.adxCommandBarPopup1);
            this.priderixMainMenu.Temporary = true;
            this.priderixMainMenu.UpdateCounter = 6;
            this.priderixMainMenu.UseForRibbon = true;
            // 
            // adxCommandBarPopup1
            // 
            resources.ApplyResources(this.adxCommandBarPopup1, "adxCommandBarPopup1");
            this.adxCommandBarPopup1.Controls.Add(this.aboutPriderix);
            this.adxCommandBarPopup1.Controls.Add(this.adxLogoutCommandBarButton);
            this.adxCommandBarPopup1.ControlTag = "d9717797-e7d3-421b-8b39-cca8745fa39e";
            this.adxCommandBarPopup1.Id = 30010;
            this.adxCommandBarPopup1.Temporary = true;
            this.adxCommandBarPopup1.UpdateCounter = 1;
            // 
            // aboutPriderix
            // 
            this.aboutPriderix.BeforeID = 927;
            resources.ApplyResources(this.aboutPriderix, "aboutPriderix");
            this.aboutPriderix.ControlTag = "c0ecf80c-672a-47e3-84a4-53c079bd9d5b";
            this.aboutPriderix.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.aboutPriderix.Temporary = true;
            this.aboutPriderix.UpdateCounter = 10;
            this.aboutPriderix.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.aboutPriderix_Click);
            // 
            // adxLogoutCommandBarButton
            // 
            resources.ApplyResources(this.adxLogoutCommandBarButton, "adxLogoutCommandBarButton");
            this.adxLogoutCommandBarButton.ControlTag = "ecae6464-151c-4835-a910-e76742cb573c";
            this.adxLogoutCommandBarButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxLogoutCommandBarButton.Temporary = true;
            this.adxLogoutCommandBarButton.UpdateCounter = 5;
            this.adxLogoutCommandBarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxLogoutCommandBarButton_Click);
            // 
            // adxContextMenu
            // 
            resources.ApplyResources(this.adxContextMenu, "adxContextMenu");
            this.adxContextMenu.CommandBarTag = "26b0b333-06bd-42ee-8912-ab1b80f91ebd";
            this.adxContextMenu.Controls.Add(this.adxCommandBarButton1);
            this.adxContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.adxContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.adxContextMenu.Temporary = true;
            this.adxContextMenu.UpdateCounter = 10;
            // 
            // adxCommandBarButton1
            // 
            resources.ApplyResources(this.adxCommandBarButton1, "adxCommandBarButton1");
            this.adxCommandBarButton1.ControlTag = "12412d89-f892-4a20-8f74-36c58501e714";
            this.adxCommandBarButton1.Image = 0;
            this.adxCommandBarButton1.ImageList = this.smallImages;
            this.adxCommandBarButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton1.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.adxCommandBarButton1.Temporary = true;
            this.adxCommandBarButton1.UpdateCounter = 10;
            this.adxCommandBarButton1.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.cbAddToPriderixButton_Click);
            // 
            // adxTabMail
            // 
            resources.ApplyResources(this.adxTabMail, "adxTabMail");
            this.adxTabMail.Controls.Add(this.adxRibbonGroup1);
            this.adxTabMail.Id = "adxRibbonTab_687e66d3d7774912836b6cfca4e3928a";
            this.adxTabMail.IdMso = "TabMail";
            this.adxTabMail.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // adxRibbonGroup1
            // 
            resources.ApplyResources(this.adxRibbonGroup1, "adxRibbonGroup1");
            this.adxRibbonGroup1.Controls.Add(this.adxAddPriderixButton);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_ee537b61777d4482b49cf0607ba40b54";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // adxAddPriderixButton
            // 
            resources.ApplyResources(this.adxAddPriderixButton, "adxAddPriderixButton");
            this.adxAddPriderixButton.Id = "adxRibbonButton_434eb4d8338b4d349241eea8993a5880";
            this.adxAddPriderixButton.Image = 0;
            this.adxAddPriderixButton.ImageList = this.bigImages;
            this.adxAddPriderixButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxAddPriderixButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxAddPriderixButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.adxAddPriderixButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxAddPriderixButton_OnClick);
            // 
            // bigImages
            // 
            this.bigImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("bigImages.ImageStream")));
            this.bigImages.TransparentColor = System.Drawing.Color.Transparent;
            this.bigImages.Images.SetKeyName(0, "td_logo_32x32.png");
            // 
            // AddinModule
            // 
            resources.ApplyResources(this, "$this");
            this.HandleShortcuts = true;
            this.Images = this.smallImages;
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
        }

        /// <summary>
        /// Creates the container on first call if InitializeComponent has not made one yet, so
        /// callers never receive null.
        /// </summary>
        public override IContainer GetContainer() 
        {
            if (components == null)
            {                
                components = new System.ComponentModel.Container();
            }

            return components;
        }
        
        /// <summary>
        /// Runs during COM registration of the assembly and hands the registered type to the
        /// library's ADXRegister.
        /// </summary>
        [ComRegisterFunction]
        public static void AddinRegister(Type t) 
        { 
            ADXRegister(t); 
        }
        
        [ComUnregisterFunction]
        public static void AddinUnregister(Type t) 
        { 
            ADXUnregister(t); 
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        public static AddinModule CurrentInstance 
        {
            // The current add-in instance for Outlook
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }

        // The root Outlook object
        public Microsoft.Office.Interop.Outlook._Application OutlookApp
        {
            // Because of the "as" cast, this is null whenever the host object is not an Outlook
            // application.
            get { return this.HostApplication as Microsoft.Office.Interop.Outlook._Application; }
        }

        /// <summary>
        /// Opens the item with the given entry ID in its own window, going through the active
        /// explorer's session. Any failure is logged instead of thrown, including no open explorer
        /// or an unknown ID.
        /// </summary>
        public void FindEmail(string id)
        {
            try
            {
                dynamic mailItem = OutlookApp.ActiveExplorer().Application.Session.GetItemFromID(id);
                if (mailItem != null)
                {   
                    mailItem.Display();
                }
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogException(ex, "url parse failed");
            }
        }

        /// <summary>
        /// The explorer comes in as object, so anything that is not an Explorer becomes null,
        /// GetData returns null and no event is raised.
        /// </summary>
        private void adxOutlookEvents_ExplorerSelectionChange(object sender, object explorer)
        {
            var exp = explorer as Outlook.Explorer;
            var data = GetData(exp);
            if (data != null && _mailItemSelected != null)
            {
                _mailItemSelected(data);
            }
        }

        /// <summary>
        /// Reads item 1 of the selection (Outlook collections are 1-based) and handles only
        /// MailItem and PostItem. For a contact, for example, both casts give null and the result
        /// is null. The mail branch has its own catch, so a mail item whose properties cannot be
        /// read yields null. The post branch fills the result only when it is still null. The outer
        /// catch turns any other COM error into null.
        /// </summary>
        private OutlookJson GetData(Outlook.Explorer exp)
        {
            try
            {
                OutlookJson result = null;
                if (exp == null || exp.Selection == null || exp.Selection.Count < 1) return result;
                var mailItem = exp.Selection.Item(1) as Outlook.MailItem;
                var postItem = exp.Selection.Item(1) as Outlook.PostItem;
                if (mailItem != null)
                {
                    try
                    {
                        result = new OutlookJson(mailItem.Subject, mailItem.EntryID, mailItem.Body);
                    }
                    catch (Exception ex)
                    {
                        Helpers.Logger.LogException(ex, "Error while trying to get post data");
                        result = null;
                    }
                }
                if (postItem != null)
                {
                    if (result == null) result = new OutlookJson(postItem.Subject, postItem.EntryID, postItem.Body);
                }
                return result;
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogException(ex, "Error while trying to get post data");
                return null;
            }
        }

        /// <summary>
        /// Lock-free add/remove: read the current delegate, build the new invocation list and
        /// publish it only if the field still holds the value read; otherwise retry with the newer
        /// value.
        /// </summary>
        public event Action<OutlookJson> MailItemSelected
        {
            add
            {
                var @event = _mailItemSelected;
                Action<OutlookJson> comparand;
                do
                {
                    comparand = @event;
                    var combined = (Action<OutlookJson>) Delegate.Combine(comparand, value);
                    // CompareExchange returns what it found in the field. If another thread
                    // changed it meanwhile, that value differs from comparand and the loop
                    // rebuilds from it.
                    @event = Interlocked.CompareExchange(ref _mailItemSelected, combined, comparand);
                }
                while (@event != comparand);
            }
            remove
            {
                var @event = _mailItemSelected;
                Action<OutlookJson> comparand;
                do
                {
                    comparand = @event;
                    // Removing a handler that is not subscribed leaves the list unchanged;
                    // removing the last handler leaves null.
                    var remaining = (Action<OutlookJson>) Delegate.Remove(comparand, value);
                    @event = Interlocked.CompareExchange(ref _mailItemSelected, remaining, comparand);
                }
                while (@event != comparand);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as MailItemSelected, guarding _addMailItem.
        /// </summary>
        public event Action<OutlookJson> AddMailItem
        {
            add
            {
                var @event = _addMailItem;
                Action<OutlookJson> comparand;
                do
                {
                    comparand = @event;
                    var combined = (Action<OutlookJson>) Delegate.Combine(comparand, value);
                    @event = Interlocked.CompareExchange(ref _addMailItem, combined, comparand);
                }
                while (@event != comparand);
            }
            remove
            {
                var @event = _addMailItem;
                Action<OutlookJson> comparand;
                do
                {
                    comparand = @event;
                    var remaining = (Action<OutlookJson>) Delegate.Remove(comparand, value);
                    @event = Interlocked.CompareExchange(ref _addMailItem, remaining, comparand);
                }
                while (@event != comparand);
            }
        }

        /// <summary>
        /// Shared by the explorer toolbar button and the context-menu button.
        /// </summary>
        private void cbAddToPriderixButton_Click(object sender)
        {
            ProcessAddSelectedMailItem();
        }

        /// <summary>
        /// Reads the active explorer's selection at click time rather than the last selection
        /// event. If there is no explorer, GetData gets null and returns null, so nothing is
        /// raised.
        /// </summary>
        private void ProcessAddSelectedMailItem()
        {
            var data = GetData(OutlookApp.ActiveExplorer());
            if (data != null && _addMailItem != null)
            {
                _addMailItem(data);
            }
        }

        private void aboutPriderix_Click(object sender)
        {
            // Shows the about dialog modally, passing this add-in's assembly.
            new About(this.GetType().Assembly).ShowDialog();
        }

        private void adxAddPriderixButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ProcessAddSelectedMailItem();
        }

        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            // From here on, anything calling the controller's OpenMail, including
            // _conn_DataRecived, opens items through FindEmail.
            PriderixController.OpenMail = CurrentInstance.FindEmail;

            // for communication with other instances of addin
            try
            {
                // Any exception while getting or starting the connection is swallowed, so the
                // add-in keeps running without these messages.
                _conn = ProcessConnectivity.Instance;
                _conn.DataRecived += _conn_DataRecived;
                _conn.StartRead();
            }
            catch
            {
            }

            // The updater is given this assembly's file path from FileName.
            _sparkle = new Sparkle("https://priderix.com/static/native_apps/outlook_app.xml", FileName);
            _sparkle.StartLoop(true);


            // On hosts with major version 14 or higher, the explorer command bar is not used for
            // the ribbon, so there only the ribbon tab's button adds items.
            if (HostMajorVersion >= 14)
                this.priderixCommandBar.UseForRibbon = false;

        }

        /// <summary>
        /// Treats the received data as an entry ID and opens it through the controller callback; it
        /// is ignored while no callback is set.
        /// </summary>
        private void _conn_DataRecived(object sender, ProcessConnectivity.DataRecivedEventArgs e)
        {
            if (PriderixController.OpenMail != null)
            {
                PriderixController.OpenMail(e.Data);
            }
        }

        /// <summary>
        /// Turns the assembly's code-base URI into a local path, unescaping encoded characters. For
        /// example, a URI segment "My%20Addins" becomes "My Addins".
        /// </summary>
        public static string FileName
        {
            get
            {
                String codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                String path = Uri.UnescapeDataString(uri.Path);
                return Path.GetFullPath(path);
            }
        }

        /// <summary>
        /// Folder that contains the add-in assembly, taken from FileName.
        /// </summary>
        public static string CodeBase
        {
            get
            {
                return Path.GetDirectoryName(FileName);
            }
        }

        /// <summary>
        /// Backing delegate for Logout; it uses the same compare-and-swap add/remove pattern as the
        /// other events.
        /// </summary>
        private EventHandler _logout;
        public event EventHandler Logout
        {
            add
            {
                var @event = _logout;
                EventHandler comparand;
                do
                {
                    comparand = @event;
                    var combined = (EventHandler)Delegate.Combine(comparand, value);
                    @event = Interlocked.CompareExchange(ref _logout, combined, comparand);
                }
                while (@event != comparand);
            }
            remove
            {
                var @event = _logout;
                EventHandler comparand;
                do
                {
                    comparand = @event;
                    var remaining = (EventHandler)Delegate.Remove(comparand, value);
                    @event = Interlocked.CompareExchange(ref _logout, remaining, comparand);
                }
                while (@event != comparand);
            }
        }

        /// <summary>
        /// Only forwards the click as Logout, with the clicked control as sender; any actual
        /// sign-out is left to subscribers.
        /// </summary>
        private void adxLogoutCommandBarButton_Click(object sender)
        {
            if (_logout != null)
            {
                _logout(sender, EventArgs.Empty);
            }
        }
    }
}
