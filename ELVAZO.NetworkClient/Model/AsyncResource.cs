/*
 * A resource that a loader fills in later, from the web, the cache or a file. The loaded bytes are
 * turned into T: raw bytes, an IconSet, or an image (an .ico file is read as an icon).
 */
using System;
using System.Drawing;
using System.IO;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class AsyncResource<T> : IAsyncResource
    {
        public string Source { get; set; }
        public string Name { get; set; }
        public string TempDir { get; set; }
        public DateTime? Modified { get; set; }
        public AsyncResourceStatus Status { get; private set; }
        public bool FromCache { get; set; }
        public Exception Exception { get; set; }
        public T Data { get; private set; }

        public event EventHandler StateChangedEvent;

        /// <summary>
        /// Status is set before the event is raised, so handlers read the new value; they run on
        /// the thread that called SetStatus.
        /// </summary>
        public void SetStatus(AsyncResourceStatus status)
        {
            this.Status = status;
            if (this.StateChangedEvent != null)
            {
                this.StateChangedEvent(this, EventArgs.Empty);
            }
        }

        public void SetData(byte[] data)
        {
            SetData(data, false);
        }

        public void SetData(byte[] data, bool isIcon)
        {
            try
            {
                // The branch is chosen by T first: byte[] keeps the array as it is, IconSet parses
                // it, and only for other types does isIcon choose Icon over Image. If a cast does
                // not fit T, it throws and is caught below.
                if (typeof(T) == typeof(byte[]))
                {
                    this.Data = (T)(object)data;
                }
                else if (typeof(T) == typeof(IconSet))
                {
                    this.Data = (T)(object)new IconSet(new MemoryStream(data));
                }
                else if (isIcon)
                {
                    this.Data = (T)(object)new Icon(new MemoryStream(data)).ToBitmap();
                }
                else
                {
                    // The MemoryStream is left open, because an image from Image.FromStream needs
                    // its stream for as long as the image exists.
                    this.Data = (T)(object)Image.FromStream(new MemoryStream(data));
                }
                SetStatus(AsyncResourceStatus.Success);
            }
            catch (Exception ex)
            {
                // A failure in decoding or casting is stored in Exception and reported as Error
                // instead of being thrown.
                this.Exception = ex;
                SetStatus(AsyncResourceStatus.Error);
            }
        }

        public void SetStream(Stream stream)
        {
            if (stream == null)
            {
                // A null stream counts as a failed load, and Exception stays unset.
                SetStatus(AsyncResourceStatus.Error);
                return;
            }
            // The passed stream is disposed after it is copied, so the caller hands over ownership
            // of it.
            using (stream)
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                // Icons are recognized by a case-insensitive .ico ending on Name: for example,
                // Logo.ICO is decoded as an icon, and a null Name counts as empty.
                SetData(ms.ToArray(), (this.Name ?? "").ToLowerInvariant().EndsWith(".ico"));
            }
        }
    }
}
