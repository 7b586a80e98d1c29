// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net (Xbox LIVE sessions), which MonoGame does not have.
// Sessions live inside this one process and nothing is sent over a network: a created session is found by a later
// BeginFind of the same type while it has open slots, each joined view has its own gamer, SendData puts the
// packet straight into the recipient's queue, and a disposed view leaves its session (the last to leave ends it).
// It is thread-safe: HighScores calls it from its thread and from callbacks.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch
    }

    public enum SendDataOptions
    {
        InOrder
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }
    }

    public class NetworkGamer
    {
        private static int mnGamers = 0;

        public string Gamertag { get; private set; }

        public NetworkGamer()
        {
            // Tags here are Gamer1, Gamer2 and so on, from one counter shared by the whole
            // process; in XNA a gamer's tag is the profile's gamertag.
            Gamertag = "Gamer" + System.Threading.Interlocked.Increment(ref mnGamers);
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private Queue<KeyValuePair<NetworkGamer, byte[]>> mPackets = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        public bool IsDataAvailable
        {
            get { lock (mPackets) return mPackets.Count > 0; }
        }

        public void SendData(PacketWriter lWriter, SendDataOptions lOptions, NetworkGamer lRecipient)
        {
            MemoryStream lStream = (MemoryStream)lWriter.BaseStream;
            LocalNetworkGamer lTarget = (LocalNetworkGamer)lRecipient;
            lock (lTarget.mPackets)
                lTarget.mPackets.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(this, lStream.ToArray()));
            lStream.SetLength(0);
        }

        public int ReceiveData(PacketReader lReader, out NetworkGamer lSender)
        {
            KeyValuePair<NetworkGamer, byte[]> lPacket;
            lock (mPackets)
                lPacket = mPackets.Dequeue();
            MemoryStream lStream = (MemoryStream)lReader.BaseStream;
            lStream.SetLength(0);
            lStream.Write(lPacket.Value, 0, lPacket.Value.Length);
            lStream.Position = 0;
            lSender = lPacket.Key;
            return lPacket.Value.Length;
        }
    }

    public class AvailableNetworkSession
    {
        internal SessionState mState;

        public int CurrentGamerCount
        {
            get { lock (mState.mGamers) return mState.mGamers.Count; }
        }

        public int OpenPublicGamerSlots
        {
            get { return mState.mnMaxGamers - CurrentGamerCount; }
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        public AvailableNetworkSessionCollection(IList<AvailableNetworkSession> lSessions) : base(lSessions)
        {
        }
    }

    /// <summary>
    /// What all the views of one session share.
    /// </summary>
    internal class SessionState
    {
        public NetworkSessionType mType;
        public int mnMaxGamers;
        public List<LocalNetworkGamer> mGamers = new List<LocalNetworkGamer>();
    }

    public class NetworkSession : IDisposable
    {
        private static List<SessionState> maSessions = new List<SessionState>();

        private SessionState mState;
        private LocalNetworkGamer mGamer;

        public bool AllowJoinInProgress { get; set; }
        public bool AllowHostMigration { get; set; }

        private NetworkSession(SessionState lState)
        {
            mState = lState;
            mGamer = new LocalNetworkGamer();
            lock (mState.mGamers)
                mState.mGamers.Add(mGamer);
        }

        public IList<LocalNetworkGamer> LocalGamers
        {
            // This stub always lists exactly one local gamer per view, while XNA lists every
            // signed-in local player who joined.
            get { return new List<LocalNetworkGamer> { mGamer }; }
        }

        public IList<NetworkGamer> RemoteGamers
        {
            get { lock (mState.mGamers) return mState.mGamers.Where(g => g != mGamer).ToList<NetworkGamer>(); }
        }

        /// <summary>
        /// Packets are delivered as they are sent, so there is nothing to pump.
        /// </summary>
        public void Update()
        {
        }

        public void Dispose()
        {
            lock (maSessions)
                lock (mState.mGamers)
                {
                    mState.mGamers.Remove(mGamer);
                    if (mState.mGamers.Count == 0)
                        maSessions.Remove(mState);
                }
        }

        /// <summary>
        /// The search properties and the local gamer count are ignored here, so any session of the
        /// type with a free slot is found; XNA matches sessions against the given search
        /// properties.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType lType, int lnMaxLocalGamers, object lSearchProperties, AsyncCallback lCallback, object lState)
        {
            return StubAsyncResult<AvailableNetworkSessionCollection>.Run(() =>
            {
                lock (maSessions)
                    return new AvailableNetworkSessionCollection(maSessions
                        .Where(s => s.mType == lType)
                        .Select(s => new AvailableNetworkSession { mState = s })
                        .Where(s => s.OpenPublicGamerSlots > 0).ToList());
            }, lCallback, lState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult lResult)
        {
            return StubAsyncResult<AvailableNetworkSessionCollection>.End(lResult);
        }

        public static IAsyncResult BeginCreate(NetworkSessionType lType, int lnMaxLocalGamers, int lnMaxGamers, AsyncCallback lCallback, object lState)
        {
            return StubAsyncResult<NetworkSession>.Run(() =>
            {
                SessionState lSession = new SessionState { mType = lType, mnMaxGamers = lnMaxGamers };
                lock (maSessions)
                    maSessions.Add(lSession);
                return new NetworkSession(lSession);
            }, lCallback, lState);
        }

        public static NetworkSession EndCreate(IAsyncResult lResult)
        {
            return StubAsyncResult<NetworkSession>.End(lResult);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession lSession, AsyncCallback lCallback, object lState)
        {
            return StubAsyncResult<NetworkSession>.Run(() => new NetworkSession(lSession.mState), lCallback, lState);
        }

        public static NetworkSession EndJoin(IAsyncResult lResult)
        {
            return StubAsyncResult<NetworkSession>.End(lResult);
        }
    }
}
