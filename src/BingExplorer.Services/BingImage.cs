/*
 * Holds one feed entry's title, author, link and date, serialized through the data contract, and
 * derives a thumbnail address from the link on every read.
 */
using System;
using System.Runtime.Serialization;

namespace BingExplorer.Services
{
    [DataContract]
    public class BingImage
    {
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Author { get; set; }
        [DataMember]
        public string Link { get; set; }
        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        /// Not a data member, so it is recomputed from Link rather than serialized; a null Link
        /// makes the escape call throw.
        /// </summary>
        public string Thumbnail
        {
            get { return GetThumbnailUri(Link); }
        }

        public static string GetThumbnailUri(string uri)
        {
            return "http://webservices.aspitalia.com/services/thumb.svc?url=" + Uri.EscapeDataString(uri) + "&w=190";
        }

        public BingImage()
        {
        }

        public BingImage(string title, string author, string link, DateTime date)
        {
            this.Title = title;
            this.Author = author;
            this.Link = link;
            this.Date = date;
        }
    }
}
