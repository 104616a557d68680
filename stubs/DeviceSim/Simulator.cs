// A plain stand-in for the power units (a master with its modules) behind the loader's links: the
// master's Ethernet port (TCP, protocol 2 "Modbus-TCP" or protocol 3 "ModBus-RTU over TCP" frames,
// switched by command 20) and the CAN bus as the LAWICEL stand-in carries it (TCP, 14-byte frames).
// A request gets a reply only where the device has one; there is no acknowledgement. One client per
// port at a time: a new client replaces the one before it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceSim
{
    public class Simulator
    {
        readonly IPAddress address;
        readonly int tcp_port, can_port;
        readonly List<Device> devices = new List<Device>();
        readonly Device master;
        TcpListener tcp_listener, can_listener;
        Socket tcp_client, can_client;
        volatile bool running;
        readonly ManualResetEvent stopping = new ManualResetEvent(false);
        readonly List<Thread> threads = new List<Thread>();
        internal bool trace;

        // The master (0x101, also 255) and modules 1..3 (or 1..modules), all in their main firmware. Device
        // IDs follow MainForm.cs:65-97: master 0x691 = hardware type 3 (FlexASD 40/60), Ethernet interface,
        // Vin 400 V, Vout 60 V; module 0xD1 = hardware type 3, Vin 400 V, Vout 60 V.
        public Simulator(IPAddress address, int tcpPort, int canPort, bool modbusTcp, int eepromWords = 16, int modules = 3)
        {
            this.address = address;
            tcp_port = tcpPort;
            can_port = canPort;
            master = new Device(true, 0x101, 21070001, 0x691, 3400, 1350, eepromWords);
            master.interface_mode = modbusTcp ? 2 : 1;
            devices.Add(master);
            for (int i = 1; i <= modules; i++)
                devices.Add(new Device(false, i, 21070100 + (uint)i, 0xD1, 3300, 1320, eepromWords));
        }

        // The modules report a zero version field, as a unit may: for their main firmware (command 17)
        // until it is programmed, or for their boot loader (command 39).
        public void Zero_Module_Version(bool boot_loader)
        {
            lock (devices)
                foreach (Device d in devices)
                    if (!d.master) d.Zero_Version(boot_loader);
        }

        // The next section erase of each unit takes this many erase status polls, unanswered while it
        // runs, before it reports done, as a large section may.
        public void Slow_Erase(int polls)
        {
            lock (devices)
                foreach (Device d in devices) d.erase_polls = polls;
        }

        public void Start()
        {
            running = true;
            stopping.Reset();
            tcp_listener = new TcpListener(address, tcp_port);
            can_listener = new TcpListener(address, can_port);
            tcp_listener.Start();
            can_listener.Start();
            Run(() => Accept(tcp_listener, true));
            Run(() => Accept(can_listener, false));
            Run(Announce);
        }

        public void Stop()
        {
            running = false;
            stopping.Set();
            tcp_listener.Stop();
            can_listener.Stop();
            lock (devices)
            {
                if (tcp_client != null) tcp_client.Close();
                if (can_client != null) can_client.Close();
            }
            foreach (Thread t in threads) t.Join();
        }

        void Run(ThreadStart work)
        {
            Thread t = new Thread(work) { IsBackground = true };
            threads.Add(t);
            t.Start();
        }

        void Accept(TcpListener listener, bool tcp)
        {
            List<Thread> served = new List<Thread>();
            try
            {
                while (running)
                {
                    Socket s = listener.AcceptSocket();
                    s.NoDelay = true;
                    lock (devices)
                    {
                        Socket old = tcp ? tcp_client : can_client;
                        if (old != null) old.Close();
                        if (tcp) tcp_client = s; else can_client = s;
                    }
                    Thread t = new Thread(() => Serve(s, tcp)) { IsBackground = true };
                    served.Add(t);
                    t.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            foreach (Thread t in served) t.Join();
        }

        // Bytes are gathered until they make a frame of the current kind. Bytes that cannot (the other
        // protocol's frame, say) are dropped once the link has been idle for 50 ms, unanswered.
        void Serve(Socket s, bool tcp)
        {
            List<byte> data = new List<byte>();
            byte[] rx = new byte[1024];
            bool garbage = false;
            try
            {
                while (running)
                {
                    if (!s.Poll(50000, SelectMode.SelectRead))
                    {
                        if (tcp) data.Clear();
                        garbage = false;
                        continue;
                    }
                    int n = s.Receive(rx);
                    if (n == 0) break;
                    if (garbage) continue;
                    for (int i = 0; i < n; i++) data.Add(rx[i]);
                    while (true)
                    {
                        bool modbus_tcp = master.interface_mode == 2;
                        int length = tcp ? TCP_Frame(data, modbus_tcp) : Math.Min(data.Count / 14, 1) * 14;
                        garbage = length < 0;
                        if (length <= 0) break;
                        byte[] frame = data.GetRange(0, length).ToArray();
                        data.RemoveRange(0, length);
                        byte[] reply = tcp ? TCP_Reply(frame, modbus_tcp) : CAN_Reply(frame);
                        lock (devices) if (reply.Length > 0) s.Send(reply);
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            s.Close();
        }

        // Length of the frame at the start of data in the given framing; 0 while it is incomplete, -1
        // when it is none.
        int TCP_Frame(List<byte> data, bool modbus_tcp)
        {
            int length;
            if (modbus_tcp)
            {
                // Modbus-TCP: b2, b3 = 0; b4, b5 = bytes after b5 = 6 + 8n.
                if (data.Count < 6) return 0;
                int count = data[4] << 8 | data[5];
                if (data[2] != 0 || data[3] != 0 || count < 14 || count > 54 || (count - 6) % 8 != 0) return -1;
                length = 6 + count;
                return data.Count < length ? 0 : length;
            }
            // ModBus-RTU over TCP: b2 = 8n, then the CRC-16/Modbus of all bytes before it, low byte first.
            if (data.Count < 3) return 0;
            if (data[2] < 8 || data[2] > 48 || data[2] % 8 != 0) return -1;
            length = 8 + data[2];
            if (data.Count < length) return 0;
            ushort crc = CRC(data, length - 2);
            return data[length - 2] == (byte)crc && data[length - 1] == (byte)(crc >> 8) ? length : -1;
        }

        // CRC-16/Modbus of the first count bytes.
        static ushort CRC(IList<byte> data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++) crc = Device.CRC_Byte(crc, data[i]);
            return crc;
        }

        byte[] TCP_Reply(byte[] f, bool modbus_tcp)
        {
            int head = modbus_tcp ? 12 : 6;
            uint id = modbus_tcp ? (uint)(f[8] << 24 | f[9] << 16 | f[10] << 8 | f[11]) : (uint)(f[3] << 16 | f[4] << 8 | f[5]);
            ulong[] packets = new ulong[(f.Length - head - (modbus_tcp ? 0 : 2)) / 8];
            for (int j = 0; j < packets.Length; j++)
                for (int k = 0; k < 8; k++) packets[j] = packets[j] << 8 | f[head + 8 * j + k];
            List<ulong> replies = Process(ref id, packets);
            if (replies.Count == 0) return new byte[0];
            byte[] r = new byte[head + 8 * replies.Count + (modbus_tcp ? 0 : 2)];
            if (modbus_tcp)
            {
                r[0] = f[0];
                r[1] = f[1];
                r[4] = (byte)((r.Length - 6) >> 8);
                r[5] = (byte)(r.Length - 6);
                r[6] = f[6];
                r[7] = f[7];
                for (int k = 0; k < 4; k++) r[8 + k] = (byte)(id >> (24 - 8 * k));
            }
            else
            {
                r[0] = f[0];
                r[1] = f[1];
                r[2] = (byte)(8 * replies.Count);
                for (int k = 0; k < 3; k++) r[3 + k] = (byte)(id >> (16 - 8 * k));
            }
            for (int j = 0; j < replies.Count; j++)
                for (int k = 0; k < 8; k++) r[head + 8 * j + k] = (byte)(replies[j] >> (56 - 8 * k));
            if (!modbus_tcp)
            {
                ushort crc = CRC(r, r.Length - 2);
                r[r.Length - 2] = (byte)crc;
                r[r.Length - 1] = (byte)(crc >> 8);
            }
            return r;
        }

        // One 14-byte frame: id (big-endian), flags (0x80 = extended), len, data bytes 0-7 with the low
        // word big-endian in 0-3 and the high word in 4-7. Each reply packet is a frame of its own.
        byte[] CAN_Reply(byte[] f)
        {
            if ((f[4] & 0x80) == 0) return new byte[0];
            uint id = (uint)(f[0] << 24 | f[1] << 16 | f[2] << 8 | f[3]);
            ulong lo = (ulong)(f[6] << 24 | f[7] << 16 | f[8] << 8 | f[9]) & 0xFFFFFFFF;
            ulong hi = (ulong)(f[10] << 24 | f[11] << 16 | f[12] << 8 | f[13]) & 0xFFFFFFFF;
            List<ulong> replies = Process(ref id, new ulong[] { hi << 32 | lo });
            byte[] r = new byte[14 * replies.Count];
            for (int j = 0; j < replies.Count; j++) CAN_Frame(r, 14 * j, id, replies[j]);
            return r;
        }

        static void CAN_Frame(byte[] r, int at, uint id, ulong v)
        {
            for (int k = 0; k < 4; k++)
            {
                r[at + k] = (byte)(id >> (24 - 8 * k));
                r[at + 6 + k] = (byte)(v >> (24 - 8 * k));
                r[at + 10 + k] = (byte)(v >> (56 - 8 * k));
            }
            r[at + 4] = 0x80;
            r[at + 5] = 8;
        }

        // Hands the request (id = cmd<<14 | node<<5 | pdo) to every device the node reaches; id becomes
        // the reply's id, the same with pdo bit 4 set.
        List<ulong> Process(ref uint id, ulong[] packets)
        {
            int cmd = (int)(id >> 14 & 0xFF), node = (int)(id >> 5 & 0x1FF);
            List<ulong> replies = new List<ulong>();
            lock (devices)
                foreach (Device d in devices)
                    if (d.Reached(node)) d.Handle(cmd, packets, replies);
            if (trace)
                Console.WriteLine("cmd {0} node 0x{1:X3}: {2:X16} x{3} -> {4}", cmd, node, packets[0], packets.Length,
                    replies.Count == 0 ? "no reply" : string.Join(" ", replies.ConvertAll(v => v.ToString("X16"))));
            id |= 0x10;
            return replies.GetRange(0, Math.Min(6, replies.Count));
        }

        // A device sitting in its bootloader announces itself on the CAN bus once a second, with its
        // serial in data bytes 0-3, until command 38 catches it.
        void Announce()
        {
            while (!stopping.WaitOne(1000))
                lock (devices)
                    foreach (Device d in devices)
                        if (d.in_boot && !d.caught && can_client != null)
                        {
                            byte[] r = new byte[14];
                            CAN_Frame(r, 0, (uint)(45 << 14 | d.node << 5 | 0x10), (ulong)d.device_id << 32 | d.serial);
                            try { can_client.Send(r); }
                            catch (SocketException) { }
                            catch (ObjectDisposedException) { }
                        }
        }
    }
}
