/*
 * Downloads the text at a URL synchronously with WebClient; a failure throws WebException.
 */
using System.Net;

namespace Daldevel.Utils
{
    public static class StreamUtils
    {
        public static string ReadFileContentFromWeb(string url)
        {
            using var client = new WebClient();
            return client.DownloadString(url);
        }
    }
}
