/*
 * Fetches an RSS feed asynchronously, turns each item element into a BingImage, and reports the
 * outcome through the LoadCompleted event. LoadAsync starts the download. The WebClient callback
 * either forwards the transport error or parses the stream, and any parse failure is also
 * delivered as an error. LoadCompletedEventArgs carries either the image array or the exception.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Threading;

namespace BingExplorer.Services
{
    public class LoadCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly IEnumerable<BingImage> images;

        public LoadCompletedEventArgs(Exception error)
            : base(error, false, null)
        {
        }

        public LoadCompletedEventArgs(IEnumerable<BingImage> images)
            : base(null, false, null)
        {
            if (images == null)
                throw new ArgumentNullException("images");

            this.images = images;
        }

        public IEnumerable<BingImage> Images
        {
            // RaiseExceptionIfNecessary throws, wrapping Error, when the load failed, so callers
            // must check Error before reading Images.
            get { RaiseExceptionIfNecessary(); return this.images; }
        }
    }

    public class BingImagesClient
    {
        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;

        public void LoadAsync()
        {
            WebClient client = new WebClient();
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(client_OpenReadCompleted);

            client.OpenReadAsync(new Uri("http://pipes.yahoo.com/pipes/pipe.run?_id=d73ebe485bc2cb5a8f357e624d325440&_render=rss"));
        }

        void client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                OnLoadCompleted(new LoadCompletedEventArgs(e.Error));
            }
            else
            {
                try
                {
                    // A missing title, author, link or pubDate element, or an unparsable date,
                    // throws here and lands in the catch below rather than escaping the callback.
                    BingImage[] images = ParseXML(e);
                    OnLoadCompleted(new LoadCompletedEventArgs(images));
                }
                catch (Exception ex)
                {
                    OnLoadCompleted(new LoadCompletedEventArgs(ex));
                }
            }
        }

        static BingImage[] ParseXML(OpenReadCompletedEventArgs e)
        {
            Thread.Sleep(2000); // simulate slow connection

            return XElement.Load(e.Result)
                // for each: item > element
                .Descendants("item")
                .Select(item => new BingImage(
                    item.Element("title").Value,
                    item.Element("author").Value,
                    item.Element("link").Value,
                    (DateTime)item.Element("pubDate")))
                .ToArray();
        }

        protected virtual void OnLoadCompleted(LoadCompletedEventArgs e)
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null invocation.
            EventHandler<LoadCompletedEventArgs> handler = LoadCompleted;
            if (handler != null) handler(this, e);
        }
    }
}
