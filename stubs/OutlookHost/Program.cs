// Stand-in for Outlook, the host program that loads the add-in and can't be had here. It does Outlook's part
// only: it creates the add-in module as Add-in Express would, connects it (Outlook 16), and shows an explorer
// window with the mails of the folder named on its command line (one text file a mail: first line the
// subject, the rest the body, the file's name its entry id), the add-in's ribbon, command bar, menu and
// context menu items with their captions, and the add-in's pane docked at the right. Each user action raises
// the add-in's event; all that follows is the add-in's own code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using OutlookPriderix;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var outlook = new OutlookApplication(Directory.GetFiles(args[0]).OrderBy(file => file).Select(file =>
            {
                var lines = File.ReadAllLines(file);
                return new Mail(Path.GetFileName(file), lines.FirstOrDefault(), string.Join(Environment.NewLine, lines.Skip(1)));
            }));
            var addin = new AddinModule();
            addin.Connect(outlook, 16);
            var components = addin.GetContainer().Components.Cast<IComponent>().ToList();

            var explorer = new Form { Text = "Outlook", Width = 1100, Height = 700 };
            var mailList = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Subject", ContextMenuStrip = new ContextMenuStrip() };
            mailList.Items.AddRange(outlook.Mails.ToArray());
            mailList.SelectedIndexChanged += delegate
            {
                outlook.Selected.Clear();
                outlook.Selected.Add(mailList.SelectedItem);
                components.OfType<ADXOutlookAppEvents>().ToList().ForEach(events => events.RaiseExplorerSelectionChange(outlook));
            };
            var menu = new MenuStrip();
            var commandBars = new ToolStrip();
            AddItems(menu.Items, components.OfType<ADXRibbonTab>());
            AddItems(menu.Items, components.OfType<ADXOlExplorerMainMenu>().SelectMany(mainMenu => mainMenu.Controls));
            AddItems(commandBars.Items, components.OfType<ADXOlExplorerCommandBar>().SelectMany(commandBar => commandBar.Controls));
            AddItems(mailList.ContextMenuStrip.Items, components.OfType<ADXContextMenu>().SelectMany(contextMenu => contextMenu.Controls));

            explorer.Controls.Add(mailList);
            foreach (var pane in components.OfType<ADXOlFormsManager>().SelectMany(manager => manager.CreateExplorerForms()))
            {
                pane.TopLevel = false;
                pane.FormBorderStyle = FormBorderStyle.None;
                pane.Dock = DockStyle.Right;
                pane.Width = 400;
                explorer.Controls.Add(pane);
                pane.Show();
            }
            explorer.Controls.Add(commandBars);
            explorer.Controls.Add(menu);
            System.Windows.Forms.Application.Run(explorer);
        }

        private static void AddItems(ToolStripItemCollection items, IEnumerable<ADXControl> controls)
        {
            foreach (var control in controls)
            {
                var item = new ToolStripMenuItem(control.Caption);
                var button = control as ADXCommandBarButton;
                var ribbonButton = control as ADXRibbonButton;
                if (button != null) item.Click += delegate { button.RaiseClick(); };
                if (ribbonButton != null) item.Click += delegate { ribbonButton.RaiseClick(); };
                AddItems(item.DropDownItems, control.Controls);
                items.Add(item);
            }
        }
    }
}
