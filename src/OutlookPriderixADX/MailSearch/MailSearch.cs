/*
 * Opens a mail or post item in Outlook from an identifier string and, when needed, searches every
 * store for it by message id while showing progress on the main form. FindEmail parses the
 * identifier into an entry id and an optional message id, then tries a direct lookup by entry id.
 * If that lookup fails or the item's id does not match, it falls back to ScanFoldersWithUI. That
 * method wires a ScanUI to the form and runs ScanFolders, which walks each store and recurses
 * through ScanFolder depth-first. COM objects fetched along the way are released in finally
 * blocks.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OutlookPriderixADX;
using Outlook;
using NLog;
using System.Text;

namespace OutlookPriderixADX.MailSearch
{
    public class MailSearch
    {
        /// <summary>
        /// Supplies the form at scan time rather than at construction; it is used only while a
        /// folder scan runs.
        /// </summary>
        private readonly Func<MainForm> getMainForm;
        private readonly Logger logger;

        private readonly _Application outlookApp;
        /// <summary>
        /// Produces the identifier compared with the parsed message id to confirm that an item
        /// found by entry id is the requested one.
        /// </summary>
        private readonly Func<MailItem, string> getMailItemId;
        private readonly Func<PostItem, string> getPostItemId;

        /// <summary>
        /// Re-entrancy guard for ScanFoldersWithUI; a second request while a scan is running gets
        /// null instead of starting another scan.
        /// </summary>
        private volatile bool scanInProgress;

        public MailSearch(
            Func<MainForm> getMainForm,
            Logger logger,
            Outlook._Application outlookApp,
            Func<MailItem, string> getMailItemId,
            Func<PostItem, string> getPostItemId
            )
        {
            this.getMainForm = getMainForm;
            this.logger = logger;
            this.outlookApp = outlookApp;
            this.getMailItemId = getMailItemId;
            this.getPostItemId = getPostItemId;
        }


        public void FindEmail(string id)
        {
            logger.Info("FindEmail: {0}", id);

            NameSpace session = null;
            try
            {
                // TryParseDataId fails only for null or empty input or a bad base64 payload, so
                // nearly any string reaches this branch.
                if (TryParseDataId(id, out var entryId, out var messageId))
                {
                    logger.Info("[Searching Mail]: Id={2} EntryId={0} MessageId={1}",
                        entryId, messageId, id);

                    session = outlookApp.Session;
                    if (session == null)
                    {
                        logger.Warn("Application.Session returns null.");
                        // Fallback so the entry-id lookup still has a MAPI namespace to work with.
                        session = outlookApp.GetNamespace("MAPI");
                    }

                    dynamic itm = null;
                    try
                    {
                        // A missing or stale entry id throws here. The exception is swallowed so
                        // the message-id scan below can still run.
                        itm = session.GetItemFromID(entryId);
                    }
                    catch
                    {
                    }

                    try
                    {
                        // Check if specified entryId is message base.
                        if (itm != null && !string.IsNullOrEmpty(messageId))
                        {
                            bool match = false;
                            MailItem mailItem = itm as MailItem;
                            PostItem postItem = itm as PostItem;
                            if (mailItem != null)
                            {
                                match = true;
                                if (!string.IsNullOrWhiteSpace(messageId))
                                {
                                    // An item with a matching entry id but a different message id
                                    // is rejected, which sends control to the folder scan.
                                    match = getMailItemId(mailItem) == messageId;
                                }
                            }
                            else if (postItem != null && !string.IsNullOrWhiteSpace(messageId))
                            {
                                match = true;
                                if (!string.IsNullOrWhiteSpace(messageId))
                                {
                                    match = getPostItemId(postItem) == messageId;
                                }
                            }
                            // Items that are neither mail nor post leave match false and also fall
                            // through to the scan.
                            if (match)
                            {
                                itm.Display();
                                return;
                            }
                        }

                        // Scan in all folders
                        if (!string.IsNullOrWhiteSpace(messageId))
                        {
                            // Replaces the looked-up item with the scan result, which is null when
                            // nothing is found, the scan is canceled, or another scan is already
                            // running.
                            itm = this.ScanFoldersWithUI(messageId);
                        }

                        if (itm != null)
                        {
                            itm.Display();
                        }
                    }
                    finally
                    {
                        if (itm != null)
                        {
                            // Releases the COM reference in every exit path, including the early
                            // return after Display.
                            Marshal.ReleaseComObject(itm);
                        }
                    }
                }
                else
                {
                    logger.Warn("Invalid message identifier: {0}", id);
                }
            }
            catch (System.Exception ex)
            {
                logger.ErrorException("FindEmail failed.", ex);
                Helpers.Logger.LogException(ex, "url parse failed");
            }
            finally
            {
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                }
            }
        }

        private MailItem ScanFoldersWithUI(string mailId)
        {
            // Records the last stage reached, so the error log names where a failure happened.
            string step = "1 - scanInProgress";
            if (scanInProgress) { return null; }
            scanInProgress = true;

            try
            {
                step = "2 - getMainForm";
                var form = getMainForm();
                if (!form.Active)
                {
                    step = "3 - form.Activate";
                    form.Activate();
                }
                try
                {
                    step = "4 - form.InvokeRequired";
                    logger.Trace("MainForm.InvokeRequired = {0}", form.InvokeRequired);
                    // A false value means this code is already on the form's UI thread. In that
                    // case the delegates below call DoEvents so the progress display repaints
                    // during the blocking scan.
                    var invokeRequired = form.InvokeRequired;
                    if (!invokeRequired)
                    {
                        logger.Error("MainForm.InvokeRequired = false.");
                    }

                    var scanUI = new ScanUI()
                    {
                        ShowDelayMs = 500,
                        ShowAction = () =>
                        {
                            // Invoke marshals to the UI thread and blocks until the form has
                            // switched to the progress view.
                            form.Invoke((System.Action)(() =>
                            {
                                form.HideBrowser();
                                form.UpdateScanProgress("", 0, 0);
                                form.ShowScanProgress();
                                if (!invokeRequired) { System.Windows.Forms.Application.DoEvents(); }
                            }));
                        },
                    };
                    // Assigned after construction because the lambda reads scanUI.Stopwatch and
                    // scanUI.Shown from the object itself.
                    scanUI.UpdateAction = (folderName, value, maximum) => {
                        logger.Trace("Elapsed: {0}ms Shown: {1}", scanUI.Stopwatch.ElapsedMilliseconds, scanUI.Shown);
                        form.Invoke((System.Action)(() => {
                            form.UpdateScanProgress(folderName, value, maximum);
                            if (!invokeRequired) { System.Windows.Forms.Application.DoEvents(); }
                        }));
                    };
                    step = "5 - form.AssignScanUI";
                    form.AssignScanUI(scanUI);

                    step = "5 - ScanFolders";
                    return this.ScanFolders(mailId, scanUI);
                }
                finally
                {
                    // Runs whether the scan finds the item, returns null, or throws, so the
                    // browser view is always restored.
                    form.Invoke((System.Action)(() =>
                    {
                        form.HideScanProgress();
                        form.ShowBrowser();
                    }));
                }
            }
            catch (System.Exception ex)
            {
                logger.ErrorException($"ScanFoldersWithUI Error: " + step, ex);
                // Rethrows after logging, so FindEmail's catch also records the failure.
                throw;
            }
            finally
            {
                // Cleared in finally so an exception cannot leave later scans blocked.
                scanInProgress = false;
            }
        }


        private MailItem ScanFolders(string mailId, ScanUI scanUI)
        {
            var sw = Stopwatch.StartNew();
            logger.Trace("ScanFolders for messageId: {0}", mailId);


            var session = outlookApp.GetNamespace("MAPI");
            var folders = session.Folders;
            try
            {
                if (session == null || folders == null) { return null; }
                // Starts the progress total at the number of top-level stores; ScanFolder raises
                // it as it discovers subfolders.
                scanUI.Maximum = folders.Count;

                // COM collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= folders.Count; i++)
                {
                    if (scanUI.Canceled) { return null; }

                    var folder = folders.Item(i);
                    MailItem result = null;

                    try
                    {
                        result = this.ScanFolder(folder, mailId, scanUI);
                    }
                    finally
                    {
                        if (folder != null)
                        {
                            Marshal.ReleaseComObject(folder);
                        }
                    }

                    if (result != null)
                    {
                        // The found item is not released here; the caller owns it and releases it
                        // after displaying it.
                        return result;
                    }
                }
                return null;
            }
            finally
            {
                if (folders != null)
                {
                    Marshal.ReleaseComObject(folders);
                }
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                }
                sw.Stop();
                logger.Trace("ScanFolders completed in {0}ms.", sw.ElapsedMilliseconds);
            }
        }

        private MailItem ScanFolder(MAPIFolder folder, string mailId, ScanUI scanUI)
        {
            // Each visited folder counts as one step. Example: two stores, the first with three
            // subfolders, moves Maximum from 2 to 5 while Value climbs to 5.
            scanUI.Value++;
            scanUI.FolderName = folder.Name;
            scanUI.Update();
            if (scanUI.Canceled) { return null; }

            logger.Trace("ScanFolder: {0}", folder.Name);

            Folders folders = null;
            try
            {
                try
                {
                    // Only folders whose default item type is mail are searched. Other folders are
                    // still recursed into below.
                    if (folder.DefaultItemType == OlItemType.olMailItem)
                    {
                        var items = folder.Items;
                        // Search ItemID
                        // http://schemas.microsoft.com/mapi/proptag/0x1035001F
                        // Outlook MailItem.InternetMessageId
                        string filterSQL = $"@SQL=\"http://schemas.microsoft.com/mapi/proptag/0x1035001F\" = '{mailId.Replace("'", "''")}'";
                        if (items.Find(filterSQL) is MailItem ret)
                        {
                            return ret;
                        }
                        Marshal.ReleaseComObject(items);
                    }
                }
                catch
                {
                }

                // Process all subfolders.
                folders = folder.Folders;
                // The total grows as the tree is discovered, so the progress bar can move
                // backwards proportionally.
                scanUI.Maximum += folders.Count; // increse count
                scanUI.Update();
                for (int i = 1; i <= folders.Count; i++)
                {
                    if (scanUI.Canceled) { return null; }

                    var sf = folders.Item(i);
                    // Depth-first: a subfolder's whole subtree is searched before its next
                    // sibling, and the first hit ends the entire walk.
                    var itm = this.ScanFolder(sf, mailId, scanUI);
                    Marshal.ReleaseComObject(sf);
                    if (itm != null)
                    {
                        // found item.
                        return itm;
                    }
                }
            }
            finally
            {
                if (folders != null)
                {
                    Marshal.ReleaseComObject(folders);
                }
            }


            return null;
        }

        private bool TryParseDataId(string id, out string entryId, out string messageId)
        {
            entryId = null;
            messageId = null;

            if (string.IsNullOrEmpty(id)) { return false; }

            // Percent-escapes are decoded first, so the prefixes below are matched on the decoded
            // text.
            id = System.Uri.UnescapeDataString(id);
            if (id.StartsWith("id3="))
            {
                // An id3= payload is base64url text. After decoding it goes through the same
                // id=/;mid= parsing as a plain identifier.
                id = id.Substring("id3=".Length);
                try
                {
                    id = FromBase64SafeUrl(id);
                }
                catch
                {
                    return false;
                }
            }

            // Example: id=ABC;mid=<x@y> gives entryId ABC and messageId <x@y>. The split is at the
            // first ;mid=, so later occurrences stay in the message id.
            if (id.StartsWith("id=") && id.Contains(";mid="))
            {
                int p = id.IndexOf(";mid=");
                entryId = id.Substring("id=".Length, p - "id=".Length);
                messageId = id.Substring(p + ";mid=".Length);
                return true;
            }
            else
            {
                // Any other form is taken whole as the entry id, and messageId stays null.
                entryId = id;
                return true;
            }
        }

        private static string FromBase64SafeUrl(string value)
        {
            // Maps the URL-safe alphabet back to standard base64. No padding is added, so the
            // input must already carry any '=' characters.
            value = value.Replace("-", "+").Replace("_", "/");
            var bin = Convert.FromBase64String(value);
            return Encoding.UTF8.GetString(bin);
        }
    }

    /// <summary>
    /// Progress state shared between the folder scan and the form. The scan writes FolderName,
    /// Value and Maximum and calls Update, while Canceled is polled at each folder to stop early.
    /// </summary>
    public class ScanUI
    {
        public string FolderName;
        public int Value;
        public int Maximum;
        /// <summary>
        /// Volatile so that a cancel written from another thread is seen by the scan's polling
        /// checks.
        /// </summary>
        public volatile bool Canceled;
        public System.Action ShowAction;
        public long Elapsed;
        public Stopwatch Stopwatch = Stopwatch.StartNew();
        public long ShowDelayMs;
        public Action<string, int, int> UpdateAction;
        public bool Shown;

        public void Update()
        {
            // Shown latches after the first call past the delay, so ShowAction runs at most once
            // per ScanUI.
            if (!Shown && Stopwatch.ElapsedMilliseconds > ShowDelayMs)
            {
                ShowAction?.Invoke();
                Shown = true;
            }

            // Progress is forwarded on every call, including before the view is shown.
            UpdateAction?.Invoke(FolderName, Value, Maximum);
        }
    }
}
