using System;
using System.IO;
using System.Windows.Forms;
using AddinExpress.OL;
using Priderix.WebView;
using WindowsPriderix;

namespace OutlookPriderix
{
    public class MainForm : ADXOlForm
    {
        private readonly ConfigurationService _configuration = new ConfigurationService();
        private readonly WebViewSocket _socket;

        public MainForm()
        {
            WebViewProcess.Path = Path.Combine(AddinModule.CodeBase, "Priderix.WebView.exe");
            WebViewProcess.ProfilePath = Path.Combine("Priderix", "OutlookPriderix");

            var startUri = _configuration.GetStartupPriderixUri();
            Helpers.Logger.Info("Priderix pane opens at {0}", startUri);
            _socket = new WebViewSocket(startUri) { Dock = DockStyle.Fill };
            _socket.DomReady += socket_DomReady;
            Controls.Add(_socket);
            Text = "Priderix";

            AddinModule.CurrentInstance.MailItemSelected += addin_MailItemSelected;
            AddinModule.CurrentInstance.AddMailItem += addin_AddMailItem;
            AddinModule.CurrentInstance.Logout += addin_Logout;
        }

        private void socket_DomReady(object sender, EventArgs e)
        {
            _configuration.SetStartupPriderixUri(_socket.Source);
        }

        private void addin_MailItemSelected(OutlookJson mail)
        {
            SendMail("outlookMailSelected", mail);
        }

        private void addin_AddMailItem(OutlookJson mail)
        {
            SendMail("outlookAddMail", mail);
        }

        private void SendMail(string function, OutlookJson mail)
        {
            var json = mail.ToJson();
            Helpers.Logger.Info("{0}: {1}", function, json);
            _socket.ExecuteJS(function, json);
        }

        private void addin_Logout(object sender, EventArgs e)
        {
            var logoutUri = _configuration.GetLogoutPriderixUri();
            Helpers.Logger.Info("Log out: {0}", logoutUri);
            _socket.LoadURL(logoutUri);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                AddinModule.CurrentInstance.MailItemSelected -= addin_MailItemSelected;
                AddinModule.CurrentInstance.AddMailItem -= addin_AddMailItem;
                AddinModule.CurrentInstance.Logout -= addin_Logout;
            }
            base.Dispose(disposing);
        }
    }
}
