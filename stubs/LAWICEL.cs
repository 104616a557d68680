// A plain stand-in for the CANUSB adapter's driver wrapper. There is no CAN bus here: it carries the
// frames over TCP to the device stand-in, at the "IPAddress" app setting and port MainForm.DEF_PORT + 1.
// Each frame is 14 bytes both ways: id (4 bytes big-endian), flags (0x80 = extended id), len, then the
// 8 data bytes in bus order. One adapter at a time; its handle is 1 while it is open.
// Results as the driver gives them: 1 = OK, -1 = error or not open, -7 = no message waiting.
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;

namespace FWLoaderMainForm
{
    public static class LAWICEL
    {
        public const byte CANMSG_EXTENDED = 0x80;

        public struct CANMsg
        {
            public uint id;
            public uint timestamp;   // milliseconds, taken when the frame was read
            public byte flags;
            public byte len;
            public ulong data;       // data byte 0 is the least significant byte
        }

        static Socket bus;

        public static uint canusb_Open(IntPtr id, string bitrate, uint code, uint mask, uint flags)
        {
            canusb_Close(1);
            try
            {
                bus = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                bus.Connect(IPAddress.Parse(ConfigurationManager.AppSettings["IPAddress"]), MainForm.DEF_PORT + 1);
                return 1;
            }
            catch (Exception)
            {
                canusb_Close(1);
                return 0;
            }
        }

        public static int canusb_Close(uint handle)
        {
            if (handle != 1 || bus == null) return -1;
            bus.Close();
            bus = null;
            return 1;
        }

        public static int canusb_SetTimeouts(uint handle, uint rx, uint tx)
        {
            if (handle != 1 || bus == null) return -1;
            bus.ReceiveTimeout = (int)rx;
            bus.SendTimeout = (int)tx;
            return 1;
        }

        // Flag 2 empties the receive queue. Writes go out at once, so no flag has anything to wait for.
        public static int canusb_Flush(uint handle, byte flags)
        {
            CANMsg msg;
            if (handle != 1 || bus == null) return -1;
            if ((flags & 2) != 0) while (canusb_Read(handle, out msg) == 1) ;
            return 1;
        }

        public static int canusb_Write(uint handle, ref CANMsg msg)
        {
            byte[] b = new byte[14];
            if (handle != 1 || bus == null) return -1;
            for (int i = 0; i < 4; i++) b[i] = (byte)(msg.id >> (24 - 8 * i));
            b[4] = msg.flags;
            b[5] = msg.len;
            for (int i = 0; i < 8; i++) b[6 + i] = (byte)(msg.data >> (8 * i));
            try { bus.Send(b); }
            catch (Exception) { return -1; }
            return 1;
        }

        // Waits at most 1 ms for a frame to start arriving.
        public static int canusb_Read(uint handle, out CANMsg msg)
        {
            byte[] b = new byte[14];
            msg = new CANMsg();
            if (handle != 1 || bus == null) return -1;
            try
            {
                if (!bus.Poll(1000, SelectMode.SelectRead)) return -7;
                for (int n = 0, r; n < 14; n += r)
                    if ((r = bus.Receive(b, n, 14 - n, SocketFlags.None)) == 0) return -1;
            }
            catch (Exception) { return -1; }
            for (int i = 0; i < 4; i++) msg.id = msg.id << 8 | b[i];
            msg.flags = b[4];
            msg.len = b[5];
            for (int i = 0; i < 8; i++) msg.data |= (ulong)b[6 + i] << (8 * i);
            msg.timestamp = (uint)Environment.TickCount;
            return 1;
        }
    }
}
