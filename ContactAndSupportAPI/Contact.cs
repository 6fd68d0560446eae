/*
 * One contact entry: its identity, display texts, image and QR image paths, a link URL, and
 * whether using it is logged to metrics.
 */
namespace ContactAndSupportAPI
{
    public class Contact
    {
        public ContactId ContactId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ImagePath { get; set; }

        public string QRImagePath { get; set; }

        public string LinkUrl { get; set; }

        public bool LogToMetrics { get; set; }

        public string HtmlValidate { get; set; }
    }
}
