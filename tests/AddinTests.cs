/*
 * Tests the add-in through the host's interfaces. One shared fixture sends NLog output to memory
 * and connects a single AddinModule to an OutlookApplication holding two mails. The tests drive
 * that module by changing the selection and clicking its components, then check the events it
 * raises, the windows it opens, what ConfigurationService keeps and which lines it logs. Because
 * xUnit shares one fixture across the class, the module, the log and the settings carry over
 * between tests. So each test detaches the handlers it adds, and some tests reset the startup
 * setting or clear the log before they act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using Microsoft.Office.Interop.Outlook;
using Application = System.Windows.Forms.Application;
using NLog;
using NLog.Targets;
using OutlookHost;
using OutlookPriderix;
using OutlookPriderix.Forms;
using Priderix.WebView;
using WindowsPriderix;
using WindowsPriderix.Services;
using Xunit;

namespace Priderix.Tests
{
    /// <summary>
    /// A post with fixed values, used to show that a selected item which is not a mail is handed on
    /// as well.
    /// </summary>
    public class Post : PostItem
    {
        public string Subject { get { return "Posted note"; } }

        public string EntryID { get { return "P1"; } }

        public string Body { get { return "Posted body"; } }

        public void Display() { }
    }

    // Outlook loads the add-in once: the host's part, with its mails.
    public class AddinFixture
    {
        /// <summary>
        /// The layout joins logger, message and exception with '|', so checks such as "url parse
        /// failed|The item could not be found: unknown-id" and "Unhandled exception|..." match
        /// across these fields.
        /// </summary>
        public readonly MemoryTarget Log = new MemoryTarget { Layout = "${logger}|${message}|${exception}" };
        public readonly OutlookApplication Outlook = new OutlookApplication(new[] { new Mail("M1", "Quarterly report", "The report."), new Mail("M2", "Lunch", "At noon?") });
        public readonly AddinModule Addin;

        public AddinFixture()
        {
            // Logging is configured before the module is created and connected, so anything logged
            // while connecting is captured too.
            var config = new NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(Log);
            LogManager.Configuration = config;
            Addin = new AddinModule();
            Addin.Connect(Outlook, 16);
        }

        /// <summary>
        /// Tests pick buttons out of these arrays by Caption; Single in the callers fails if a
        /// caption matches more or fewer components than expected.
        /// </summary>
        public T[] Components<T>() { return Addin.GetContainer().Components.OfType<T>().ToArray(); }

        /// <summary>
        /// Mirrors the host program's list click: it replaces the selection, leaving it empty for
        /// null, then raises the change on the one ADXOutlookAppEvents component.
        /// </summary>
        public void Select(object item)
        {
            Outlook.Selected.Clear();
            if (item != null) Outlook.Selected.Add(item);
            Components<ADXOutlookAppEvents>().Single().RaiseExplorerSelectionChange(Outlook);
        }

        /// <summary>
        /// A plain substring search over every captured line, so a line left over from an earlier
        /// test also counts.
        /// </summary>
        public bool Logged(string text) { return Log.Logs.Any(line => line.Contains(text)); }
    }

    public class AddinTests : IClassFixture<AddinFixture>
    {
        readonly AddinFixture _f;

        public AddinTests(AddinFixture fixture) { _f = fixture; }

        /// <summary>
        /// Polls up to 50 times, 100 ms apart (about five seconds), and pumps messages first so
        /// that a window shown by the add-in reaches OpenForms; on timeout it returns null and the
        /// caller's Close throws.
        /// </summary>
        static Form OpenedWindow(string title)
        {
            for (int i = 0; i < 50; i++)
            {
                Application.DoEvents();
                var window = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == title);
                if (window != null) return window;
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void SelectingMailOrPostHandsItOnAndEmptySelectionDoesNot()
        {
            var selected = new List<OutlookJson>();
            Action<OutlookJson> onSelected = selected.Add;
            _f.Addin.MailItemSelected += onSelected;
            // A mail, a post and an empty selection in turn: only the first two may reach the
            // handler, in that order, as Subject|EntryId|Body.
            _f.Select(_f.Outlook.Mails[0]);
            _f.Select(new Post());
            _f.Select(null);
            _f.Addin.MailItemSelected -= onSelected;
            Assert.Equal(new[] { "Quarterly report|M1|The report.", "Posted note|P1|Posted body" }, selected.Select(m => m.Subject + "|" + m.EntryId + "|" + m.Body));
        }

        [Fact]
        public void EachAddToPriderixControlAddsSelectedMail()
        {
            _f.Select(_f.Outlook.Mails[1]);
            var added = new List<OutlookJson>();
            Action<OutlookJson> onAdd = added.Add;
            _f.Addin.AddMailItem += onAdd;
            // With the second mail selected, three entries of M2 are expected: one comes from the
            // single ribbon button, so two command bar buttons carry this caption.
            foreach (var button in _f.Components<ADXCommandBarButton>().Where(b => b.Caption == "Add to Priderix")) button.RaiseClick();
            _f.Components<ADXRibbonButton>().Single(b => b.Caption == "Add to Priderix").RaiseClick();
            _f.Addin.AddMailItem -= onAdd;
            Assert.Equal(new[] { "M2", "M2", "M2" }, added.Select(m => m.EntryId));
        }

        [Fact]
        public void LogOutRaisesLogout()
        {
            int logouts = 0;
            EventHandler onLogout = (s, e) => logouts++;
            _f.Addin.Logout += onLogout;
            _f.Components<ADXCommandBarButton>().Single(b => b.Caption == "Log out").RaiseClick();
            _f.Addin.Logout -= onLogout;
            Assert.Equal(1, logouts);
        }

        [Fact]
        public void AboutShowsNameVersionCopyrightAndWebsite()
        {
            string shown = null;
            EventHandler onIdle = null;
            // The assertion runs straight after RaiseClick without pumping, so the About form must
            // run its own message loop during the click. This Idle handler runs inside that loop,
            // reads the texts of the first container's controls, unhooks itself and closes the
            // form so the click can return.
            onIdle = (s, e) =>
            {
                var about = Application.OpenForms.OfType<About>().FirstOrDefault();
                if (about == null) return;
                Application.Idle -= onIdle;
                shown = string.Join("|", about.Controls[0].Controls.Cast<Control>().Select(c => c.Text));
                about.Close();
            };
            Application.Idle += onIdle;
            _f.Components<ADXCommandBarButton>().Single(b => b.Caption == "About").RaiseClick();
            Assert.Equal("Priderix for Outlook|Version 1.0.0.0|Copyright © Priderix|http://win.priderix.com/|OK", shown);
        }

        [Fact]
        public void FindEmailShowsItemAndLogsUnknownId()
        {
            // A known id opens the item's window, titled with its subject; an unknown id must be
            // logged rather than thrown.
            _f.Addin.FindEmail("M1");
            OpenedWindow("Quarterly report").Close();
            _f.Addin.FindEmail("unknown-id");
            Assert.True(_f.Logged("url parse failed|The item could not be found: unknown-id"));
        }

        [Fact]
        public void AfterInitializeIdWrittenThroughProcessConnectivityOpensMail()
        {
            Assert.False(_f.Components<ADXOlExplorerCommandBar>().Single().UseForRibbon);
            // Writing an entry id through ProcessConnectivity must make the connected add-in open
            // that mail, found by its subject "Lunch".
            ProcessConnectivity.Instance.Write("M2");
            OpenedWindow("Lunch").Close();
        }

        [Fact]
        public void ConfigurationKeepsPriderixPagesOnlyAndFallsBackToHome()
        {
            var configuration = new ConfigurationService();
            // With no stored value the home page is used. Of the three pages set, only the
            // priderix.com one is kept; a foreign host and one that merely begins with
            // "priderix.com" are refused, so /tasks stays.
            OutlookPriderix.Properties.Settings.Default.StartupPriderixUri = null;
            Assert.Equal(configuration.GetHomeUri(), configuration.GetStartupPriderixUri());
            configuration.SetStartupPriderixUri(new Uri("https://priderix.com/tasks"));
            configuration.SetStartupPriderixUri(new Uri("https://example.com/"));
            configuration.SetStartupPriderixUri(new Uri("https://priderix.com.example.net/"));
            Assert.Equal(new Uri("https://priderix.com/tasks"), configuration.GetStartupPriderixUri());
        }

        [Fact]
        public void UnhandledExceptionFromAddinIsLoggedAndDealtWith()
        {
            Assert.NotNull(Helpers.Logger);
            // A relative Uri makes SetStartupPriderixUri throw; passing that exception to
            // OnThreadException must log it, while an exception raised outside the add-in must not
            // be logged.
            var fromAddin = Record.Exception(() => new ConfigurationService().SetStartupPriderixUri(new Uri("tasks", UriKind.Relative)));
            Application.OnThreadException(fromAddin);
            Application.OnThreadException(new InvalidOperationException("not from the add-in"));
            Assert.True(_f.Logged("Unhandled exception|" + fromAddin.Message));
            Assert.False(_f.Logged("not from the add-in"));
        }

        MainForm OpenPane()
        {
            // The pane comes from the one forms manager, as the host docks it; callers dispose it
            // with using.
            var pane = (MainForm)_f.Components<ADXOlFormsManager>().Single().CreateExplorerForms().Single();
            pane.Show();
            return pane;
        }

        [Fact]
        public void PaneSendsSelectedAndAddedMailToPage()
        {
            using (OpenPane())
            {
                _f.Select(_f.Outlook.Mails[0]);
                _f.Components<ADXRibbonButton>().Single().RaiseClick();
            }
            // Both the selection and the ribbon click must reach the page's script with the same
            // JSON for the first mail.
            var json = new OutlookJson("Quarterly report", "M1", "The report.").ToJson();
            Assert.True(_f.Logged("JS=outlookMailSelected, args=[" + json + "]"));
            Assert.True(_f.Logged("JS=outlookAddMail, args=[" + json + "]"));
        }

        [Fact]
        public void PaneLoadsLogoutPageOnLogOut()
        {
            using (OpenPane()) _f.Components<ADXCommandBarButton>().Single(b => b.Caption == "Log out").RaiseClick();
            Assert.True(_f.Logged("URL=https://priderix.com/Users/logout?mini=1"));
        }

        [Fact]
        public void PaneKeepsLoadedPriderixPageForNextStart()
        {
            // The stored page and the log are reset, so the final check sees only what this test
            // produces.
            OutlookPriderix.Properties.Settings.Default.StartupPriderixUri = null;
            _f.Log.Logs.Clear();
            using (var pane = OpenPane())
            {
                var socket = pane.Controls.OfType<WebViewSocket>().Single();
                var handler = new WebViewServiceHandler("pane");
                // A Priderix page and then a foreign one report DOM ready; a second pane must open
                // at the Priderix page, so the foreign page was not stored.
                handler.OnDomReady(socket.SocketId, new Uri("https://priderix.com/projects"));
                handler.OnDomReady(socket.SocketId, new Uri("https://example.com/"));
                WebViewTests.RunLoop();
            }
            using (OpenPane()) { }
            Assert.True(_f.Logged("Priderix pane opens at https://priderix.com/projects"));
        }
    }
}
