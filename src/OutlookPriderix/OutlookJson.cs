using System.Web.Script.Serialization;

namespace WindowsPriderix
{
    public class OutlookJson
    {
        public OutlookJson(string subject, string entryId, string body)
        {
            Subject = subject;
            EntryId = entryId;
            Body = body;
        }

        public string Subject { get; private set; }

        public string EntryId { get; private set; }

        public string Body { get; private set; }

        public string ToJson()
        {
            return new JavaScriptSerializer().Serialize(this);
        }
    }
}
