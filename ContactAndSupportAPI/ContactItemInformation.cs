/*
 * A contact entry held mostly as strings, with fields that parallel Contact under other names;
 * LogToMetrics is text here rather than a bool.
 */
namespace ContactAndSupportAPI
{
    public class ContactItemInformation
    {
        public ContactId ID { get; set; }

        public string ContactName { get; set; }

        public string ContactDescription { get; set; }

        public string ContactImage { get; set; }

        public string QRImage { get; set; }

        public string ContactURL { get; set; }

        public string LogToMetrics { get; set; }

        public string HtmlValidate { get; set; }
    }
}
