using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VeltaLio.Diagnostics;

namespace VeltaLio.Device.Tools.FileManager
{
    /// <summary>
    /// The file manager's saved state: the transfer sessions by session id, kept as JSON in a file.
    /// </summary>
    public class StateObject
    {
        public FileTransferSessions FileTransferStates { get; set; } = new FileTransferSessions();

        /// <summary>
        /// The state saved in the file, or null when there is none or it cannot be read.
        /// </summary>
        public static StateObject LoadJSON(string file)
        {
            try
            {
                if (!File.Exists(file))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<StateObject>(File.ReadAllText(file));
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(StateObject), nameof(LoadJSON), ex);
                return null;
            }
        }

        public void SaveJSON(string file)
        {
            File.WriteAllText(file, JsonConvert.SerializeObject(this));
        }
    }

    /// <summary>
    /// Transfer sessions by session id. An unknown id reads as null; enumerating yields the sessions.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FileTransferSessions : IEnumerable<FileTransferSession>
    {
        [JsonProperty("Sessions")]
        private ConcurrentDictionary<string, FileTransferSession> sessions = new ConcurrentDictionary<string, FileTransferSession>();

        public FileTransferSession this[string sessionId]
        {
            get
            {
                return sessionId != null && this.sessions.TryGetValue(sessionId, out var session) ? session : null;
            }

            set
            {
                this.sessions[sessionId] = value;
            }
        }

        public bool Remove(string sessionId)
        {
            return sessionId != null && this.sessions.TryRemove(sessionId, out _);
        }

        public void Clear()
        {
            this.sessions.Clear();
        }

        public IEnumerator<FileTransferSession> GetEnumerator()
        {
            return this.sessions.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
