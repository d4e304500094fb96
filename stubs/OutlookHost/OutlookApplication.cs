// Stand-in for Outlook's object model, as the stand-in Outlook host serves it to the add-in: the explorer,
// its selection and session over a list of mails. Like Outlook's, its calls from other threads run on the
// thread that made it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHost
{
    public class OutlookApplication : Application, Explorer, Selection, NameSpace
    {
        private readonly Control _thread = new Control();

        public OutlookApplication(IEnumerable<Mail> mails)
        {
            _thread.CreateControl();
            Mails = mails.ToList();
            Mails.ForEach(mail => mail.Application = this);
        }

        public List<Mail> Mails { get; }

        public List<object> Selected { get; } = new List<object>();

        /// <summary>
        /// ActiveExplorer, Session, Selection and Explorer.Application all return this one object,
        /// whereas in Outlook they are distinct objects.
        /// </summary>
        public Explorer ActiveExplorer()
        {
            return this;
        }

        public NameSpace Session
        {
            get { return this; }
        }

        Selection Explorer.Selection
        {
            get { return this; }
        }

        Application Explorer.Application
        {
            get { return this; }
        }

        public int Count
        {
            get { return Selected.Count; }
        }

        public object Item(object index)
        {
            return Selected[(int)index - 1];
        }

        public object GetItemFromID(string entryId)
        {
            var mail = Mails.FirstOrDefault(m => m.EntryID == entryId);
            if (mail == null) throw new COMException("The item could not be found: " + entryId);
            return mail;
        }

        internal void Show(Mail mail)
        {
            _thread.BeginInvoke((Action)delegate
            {
                var window = new Form { Text = mail.Subject, Width = 500, Height = 350 };
                window.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Text = mail.Body });
                window.Show();
            });
        }
    }

    public class Mail : MailItem
    {
        public Mail(string entryId, string subject, string body)
        {
            EntryID = entryId;
            Subject = subject;
            Body = body;
        }

        internal OutlookApplication Application { get; set; }

        public string Subject { get; }

        public string EntryID { get; }

        public string Body { get; }

        /// <summary>
        /// Display opens a plain window with the subject and body, not an Outlook inspector.
        /// </summary>
        public void Display()
        {
            Application.Show(this);
        }
    }
}
