// Stand-in for Microsoft.Office.Interop.Outlook, the types of the host program (Outlook), which no registry
// serves here: only the interfaces and members that the add-in calls. The stand-in host implements them.
namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        Explorer ActiveExplorer();

        NameSpace Session { get; }
    }

    public interface Application : _Application
    {
    }

    public interface Explorer
    {
        Selection Selection { get; }

        Application Application { get; }
    }

    public interface Selection
    {
        int Count { get; }

        object Item(object Index);
    }

    public interface NameSpace
    {
        object GetItemFromID(string EntryIDItem);
    }

    public interface MailItem
    {
        /// <summary>
        /// Subject and Body are get-only here, unlike the Outlook interop MailItem, where both can
        /// be set.
        /// </summary>
        string Subject { get; }

        string EntryID { get; }

        string Body { get; }

        void Display();
    }

    public interface PostItem
    {
        string Subject { get; }

        string EntryID { get; }

        string Body { get; }

        void Display();
    }
}
