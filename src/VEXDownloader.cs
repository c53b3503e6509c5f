/*
 * Wraps WebClient for string and file downloads, giving each new client the shared Credentials, so
 * whatever Credentials holds when a call starts applies to it. The synchronous calls make a client
 * per call and dispose it. The asynchronous call keeps its client in a field so AbortDownload can
 * cancel it.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace winVEXOSUtil
{
    /// <summary>
    /// Downloads from the firmware server, with the credentials of the private beta sign-in once given.
    /// </summary>
    public static class VEXDownloader
    {
        public static ICredentials Credentials;
        private static WebClient asyncClient;

        private static WebClient NewClient()
        {
            return new WebClient { Credentials = Credentials };
        }

        public static string DownloadString(string url)
        {
            using (WebClient client = NewClient())
            {
                return client.DownloadString(url);
            }
        }

        public static void DownloadFile(string url, string file)
        {
            using (WebClient client = NewClient())
            {
                client.DownloadFile(url, file);
            }
        }

        public static void DownloadFileAsync(string url, string file, AsyncCompletedEventHandler completed)
        {
            asyncClient = NewClient();
            // The handler is attached to this client only; a later DownloadFileAsync replaces
            // asyncClient, so AbortDownload afterwards cancels just the newest download.
            asyncClient.DownloadFileCompleted += completed;
            asyncClient.DownloadFileAsync(new Uri(url), file);
        }

        public static void AbortDownload()
        {
            if (asyncClient != null)
            {
                asyncClient.CancelAsync();
            }
        }
    }
}
