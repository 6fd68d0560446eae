/*
 * Identifier and two path strings for one patch the engine downloads.
 */
namespace WelbeLio.APIs
{
    public class Patch
    {
        public string Id { get; set; }

        public string DownLoadPath { get; set; }

        public string UrlPath { get; set; }
    }
}
