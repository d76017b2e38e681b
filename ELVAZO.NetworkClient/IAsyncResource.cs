/*
 * A resource filled in by a loader through SetStatus, SetData, SetStream and Exception. Consumers
 * can only read Status and follow changes through StateChangedEvent.
 */
using System;
using System.IO;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient
{
    public interface IAsyncResource
    {
        string Source { get; set; }

        string Name { get; set; }

        string TempDir { get; set; }

        DateTime? Modified { get; set; }

        AsyncResourceStatus Status { get; }

        bool FromCache { get; set; }

        Exception Exception { get; set; }

        event EventHandler StateChangedEvent;

        void SetStatus(AsyncResourceStatus status);

        void SetData(byte[] data);

        void SetStream(Stream stream);
    }
}
