// Stands in for XNA's Microsoft.Xna.Framework.Net. System link needs no server (two consoles on one
// network), so SystemLink sessions are a small working replacement on this machine's loopback address
// (127.0.0.1) only: the host listens on a TCP port and names it in a file of the discovery folder
// (<temp>/xna-systemlink, or the folder XNA_SYSTEMLINK_DIR names) while a public seat is open; Find
// lists those files, Join connects. Data goes in order to the other gamers of the session (a joining
// gamer knows the host only: the game's sessions hold two). Update raises GamerJoined, drops a gamer
// whose connection closed and raises SessionEnded when the host goes. PlayerMatch (online) and invites
// stay unavailable: no gamer is signed in to Live.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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
        HostEndedSession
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

        readonly List<NetworkGamer> all = new List<NetworkGamer>();
        readonly List<NetworkGamer> remote = new List<NetworkGamer>();
        // Joins and departures seen by the connection threads, applied by Update.
        readonly Queue<NetworkGamer> joined = new Queue<NetworkGamer>();
        readonly Queue<NetworkGamer> left = new Queue<NetworkGamer>();
        readonly TcpListener listener;
        readonly int publicSeats;
        string advertised;          // this host's discovery file, null while none is written
        bool disposed;

        NetworkSession(bool isHost, TcpListener listener, int publicSeats)
        {
            IsHost = isHost;
            this.listener = listener;
            this.publicSeats = publicSeats;
            LocalNetworkGamer local = new LocalNetworkGamer(Gamer.SignedInGamers[PlayerIndex.One].Gamertag, this);
            all.Add(local);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(new List<LocalNetworkGamer> { local });
            AllGamers = new GamerCollection<NetworkGamer>(all);
            RemoteGamers = new GamerCollection<NetworkGamer>(remote);
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            return Create(sessionType, maxLocalGamers, maxGamers, 0, null);
        }

        /// <summary>
        /// Hosts a session; private seats are kept for invited gamers, so only the others are listed.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            SystemLinkOnly(sessionType);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            NetworkSession session = new NetworkSession(true, listener, maxGamers - privateGamerSlots);
            session.Advertise();
            new Thread(session.Accept) { IsBackground = true }.Start();
            return session;
        }

        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties)
        {
            SystemLinkOnly(sessionType);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            if (Directory.Exists(Folder))
                foreach (string file in Directory.GetFiles(Folder))
                {
                    try
                    {
                        // A file left by a host that has quit is removed.
                        Process.GetProcessById(int.Parse(File.ReadAllText(file)));
                        found.Add(new AvailableNetworkSession(int.Parse(Path.GetFileName(file))));
                    }
                    catch (ArgumentException)
                    {
                        File.Delete(file);
                    }
                    catch (Exception e) when (e is IOException || e is FormatException)
                    {
                        // The host is writing it or took it down meanwhile.
                    }
                }
            return new AvailableNetworkSessionCollection(found);
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(IPAddress.Loopback, availableSession.Port);
                BinaryWriter writer = new BinaryWriter(client.GetStream());
                writer.Write(Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                writer.Flush();
                // The host answers with its gamertag, or closes when no seat is left.
                string hostTag = new BinaryReader(client.GetStream()).ReadString();
                NetworkSession session = new NetworkSession(false, null, 0);
                session.Connect(new NetworkGamer(hostTag, client));
                return session;
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
                client.Close();
                throw new InvalidOperationException("The network session is no longer available.");
            }
        }

        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            throw new InvalidOperationException("No invitation has been accepted.");
        }

        static void SystemLinkOnly(NetworkSessionType sessionType)
        {
            if (sessionType != NetworkSessionType.SystemLink)
                throw new InvalidOperationException("No gamer is signed in to Xbox LIVE.");
        }

        static string Folder
        {
            get
            {
                return Environment.GetEnvironmentVariable("XNA_SYSTEMLINK_DIR")
                    ?? Path.Combine(Path.GetTempPath(), "xna-systemlink");
            }
        }

        public bool IsHost { get; private set; }

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        /// <summary>
        /// Applies the joins and departures seen since the last call and raises their events.
        /// Data needs no pumping: it is readable as soon as it arrives.
        /// </summary>
        public void Update()
        {
            while (true)
            {
                NetworkGamer gamer;
                lock (joined)
                {
                    if (joined.Count == 0)
                        break;
                    gamer = joined.Dequeue();
                    all.Add(gamer);
                    remote.Add(gamer);
                }
                if (GamerJoined != null)
                    GamerJoined(this, new GamerJoinedEventArgs(gamer));
            }
            while (true)
            {
                lock (left)
                {
                    if (left.Count == 0)
                        break;
                    NetworkGamer gamer = left.Dequeue();
                    lock (joined)
                    {
                        all.Remove(gamer);
                        remote.Remove(gamer);
                    }
                }
                if (!IsHost)
                {
                    if (SessionEnded != null)
                        SessionEnded(this, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession));
                    return;
                }
                Advertise();
            }
        }

        // Takes joining gamers while a public seat is open.
        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                try
                {
                    string tag = new BinaryReader(client.GetStream()).ReadString();
                    lock (joined)
                    {
                        if (disposed || all.Count + joined.Count >= publicSeats)
                        {
                            client.Close();
                            continue;
                        }
                        BinaryWriter writer = new BinaryWriter(client.GetStream());
                        writer.Write(LocalGamers[0].Gamertag);
                        writer.Flush();
                        Connect(new NetworkGamer(tag, client));
                    }
                    Advertise();
                }
                catch (Exception e) when (e is IOException || e is InvalidOperationException)
                {
                    client.Close();
                }
            }
        }

        void Connect(NetworkGamer gamer)
        {
            lock (joined)
                joined.Enqueue(gamer);
            new Thread(() => Receive(gamer)) { IsBackground = true }.Start();
        }

        // Each packet is its length, then its bytes; they go to the local gamer as they come.
        void Receive(NetworkGamer sender)
        {
            try
            {
                BinaryReader reader = new BinaryReader(sender.Connection.GetStream());
                while (true)
                {
                    byte[] packet = reader.ReadBytes(reader.ReadInt32());
                    LocalGamers[0].Deliver(packet, sender);
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException)
            {
                sender.Connection.Close();
                lock (left)
                    left.Enqueue(sender);
            }
        }

        internal void Send(byte[] packet)
        {
            foreach (NetworkGamer gamer in remote)
            {
                try
                {
                    lock (gamer)
                    {
                        BinaryWriter writer = new BinaryWriter(gamer.Connection.GetStream());
                        writer.Write(packet.Length);
                        writer.Write(packet);
                        writer.Flush();
                    }
                }
                catch (Exception e) when (e is IOException || e is InvalidOperationException)
                {
                    // The receiving thread reports the departure.
                }
            }
        }

        // The host is listed in the discovery folder while it has an open public seat.
        void Advertise()
        {
            lock (joined)
            {
                bool open = IsHost && !disposed && all.Count + joined.Count < publicSeats;
                if (open && advertised == null)
                {
                    Directory.CreateDirectory(Folder);
                    advertised = Path.Combine(Folder, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
                    File.WriteAllText(advertised, Environment.ProcessId.ToString());
                }
                else if (!open && advertised != null)
                {
                    File.Delete(advertised);
                    advertised = null;
                }
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            lock (joined)
                disposed = true;
            Advertise();
            if (listener != null)
                listener.Stop();
            lock (joined)
                foreach (NetworkGamer gamer in joined)
                    gamer.Connection.Close();
            foreach (NetworkGamer gamer in remote)
                gamer.Connection.Close();
        }
    }

    public class AvailableNetworkSession
    {
        internal AvailableNetworkSession(int port)
        {
            Port = port;
        }

        internal int Port { get; private set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }

    public class NetworkGamer : Gamer
    {
        // A remote gamer, reached through its connection.
        internal NetworkGamer(string gamertag, TcpClient connection)
            : base(gamertag)
        {
            Connection = connection;
        }

        internal TcpClient Connection { get; private set; }

        public bool IsLocal
        {
            get { return Connection == null; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly NetworkSession session;
        readonly Queue<KeyValuePair<byte[], NetworkGamer>> inbox = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        internal LocalNetworkGamer(string gamertag, NetworkSession session)
            : base(gamertag, null)
        {
            this.session = session;
        }

        public bool IsDataAvailable
        {
            get
            {
                lock (inbox)
                    return inbox.Count > 0;
            }
        }

        /// <summary>
        /// Sends the packet to every other gamer of the session; the writer is emptied for the next
        /// packet. Loopback TCP keeps every packet and its order, whatever the options.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            MemoryStream stream = (MemoryStream)data.BaseStream;
            data.Flush();
            session.Send(stream.ToArray());
            stream.SetLength(0);
        }

        /// <summary>
        /// Puts the oldest packet received into the reader, from its start, and names who sent it.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<byte[], NetworkGamer> packet;
            lock (inbox)
            {
                if (inbox.Count == 0)
                    throw new InvalidOperationException("No network data is available.");
                packet = inbox.Dequeue();
            }
            MemoryStream stream = (MemoryStream)data.BaseStream;
            stream.SetLength(0);
            stream.Write(packet.Key, 0, packet.Key.Length);
            stream.Position = 0;
            sender = packet.Value;
            return packet.Key.Length;
        }

        internal void Deliver(byte[] packet, NetworkGamer sender)
        {
            lock (inbox)
                inbox.Enqueue(new KeyValuePair<byte[], NetworkGamer>(packet, sender));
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
