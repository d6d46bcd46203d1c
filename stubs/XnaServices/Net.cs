// Stands in for XNA's Microsoft.Xna.Framework.Net. The game's server is not rebuilt: a created session
// holds only the local gamer (as host), Find finds no session, no remote gamer joins, data sent reaches
// nobody and none is ever received.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        SystemLink,
        PlayerMatch
    }

    public enum SendDataOptions
    {
        None,
        ReliableInOrder
    }

    public enum NetworkSessionEndReason
    {
    }

    public class NetworkSessionProperties
    {
    }

    public sealed class NetworkSession : IDisposable
    {
        // Never raised: no invite can arrive.
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        NetworkSession()
        {
            LocalNetworkGamer local = new LocalNetworkGamer(Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(new List<LocalNetworkGamer> { local });
            AllGamers = new GamerCollection<NetworkGamer>(new List<NetworkGamer> { local });
            RemoteGamers = new GamerCollection<NetworkGamer>(new List<NetworkGamer>());
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            return new NetworkSession();
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            return new NetworkSession();
        }

        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties)
        {
            return new AvailableNetworkSessionCollection();
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            throw new InvalidOperationException("The network session is no longer available.");
        }

        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            throw new InvalidOperationException("No invitation has been accepted.");
        }

        // The session was made here, so the local gamer hosts it.
        public bool IsHost
        {
            get { return true; }
        }

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        // Nobody joins, leaves or sends, so there is nothing to pump.
        public void Update()
        {
        }

        public void Dispose()
        {
        }
    }

    public class AvailableNetworkSession
    {
        AvailableNetworkSession()
        {
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection()
            : base(new List<AvailableNetworkSession>())
        {
        }

        public void Dispose()
        {
        }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(string gamertag)
            : base(gamertag)
        {
        }

        // Only local gamers are ever in a session here.
        public bool IsLocal
        {
            get { return true; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(string gamertag)
            : base(gamertag)
        {
        }

        public bool IsDataAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// The packet reaches nobody; the writer is emptied for the next packet.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            data.BaseStream.SetLength(0);
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            throw new InvalidOperationException("No network data is available.");
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }
}
