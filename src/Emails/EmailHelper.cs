namespace Violet.Communication.Emails
{
    /// <summary>
    /// Address lists and attachments for the email clients; an attachment is a URL or a local path.
    /// </summary>
    public static class EmailHelper
    {
        /// <summary>
        /// One HttpClient is shared by all downloads instead of a new one per attachment.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient();

        public static string[] Clean(IEnumerable<string> values)
        {
            // A null input gives an empty array. Entries are trimmed and blank ones dropped.
            return (values ?? new string[0]).Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()).ToArray();
        }

        public static string[] Split(string list)
        {
            // For example, "a, ,b" gives ["a", "b"], and null gives [].
            return Clean(list?.Split(','));
        }

        static bool IsUrl(string location)
        {
            return location.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || location.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        public static byte[] ReadFile(string location)
        {
            location = location.Trim();
            // The download blocks until it finishes. A failed download or missing file throws to
            // the caller.
            return IsUrl(location) ? httpClient.GetByteArrayAsync(location).GetAwaiter().GetResult() : File.ReadAllBytes(location);
        }

        public static string FileName(string location)
        {
            location = location.Trim();
            // For a URL only the path part is used, so a URL whose path ends in /files/report.pdf
            // and that carries a query string gives report.pdf.
            return Path.GetFileName(IsUrl(location) ? new Uri(location).LocalPath : location);
        }
    }
}
