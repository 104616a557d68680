// Part of a plain stand-in for the power units (a master with its modules): one unit on the CAN bus,
// the master or a module, with its serial number, device ID, firmware versions, status flags, EEPROM
// pages, on/off state and fault word, and whether it runs the main firmware or the bootloader. Every
// reply is computed from the request and this state, for the commands the loader sends.
// Commands 50-52 and 55-56 are the loader's CMD_READ/WRITE_SERIAL_AND_DEVICE_ID, CMD_RECOVER_SERIAL_FROM_EEPROM
// and CMD_INT_SILENCE/ENABLE_LISTEN_CAN_ID; 17 is its CMD_FIRMWARE_VERSION_AND_DEVICE_ID and 39 its
// CMD_REQUEST_FIRMWARE_FIXED_VERSION.
using System;
using System.Collections.Generic;

namespace DeviceSim
{
    class Device
    {
        class Section
        {
            public uint address;
            public int length, written;
        }

        public readonly bool master;
        public readonly int node;           // a module's ID, or 0x101 for the master
        public uint serial, device_id;
        public bool in_boot, caught;
        public int interface_mode;          // the master's Ethernet framing: 2 = Modbus-TCP, 1 = ModBus-RTU over TCP
        public int erase_polls;             // erase status polls the next section erase leaves unanswered

        int version;                        // main firmware version x1000
        int boot_version;                   // 0: an older boot loader, which answers a section header itself
        bool silent;                        // main: after a silence command; boot: another serial was selected (37)
        uint flags = 0xFFFFFFFF;
        bool on = true, can0_disabled;
        uint faults = 0x0005;
        int defaults_register;
        DateTime fdr_erased_at;
        readonly ushort[][] eeprom = new ushort[2][];
        List<ushort> eeprom_write = new List<ushort>();
        int eeprom_row;
        readonly Dictionary<uint, ushort> flash = new Dictionary<uint, ushort>();
        readonly Dictionary<uint, Section> sections = new Dictionary<uint, Section>();
        Section current;
        readonly List<ushort> block = new List<ushort>();
        ulong last_check;

        public Device(bool is_master, int can_node, uint serial_number, uint id, int main_version, int boot_loader_version, int eeprom_words)
        {
            master = is_master;
            node = can_node;
            serial = serial_number;
            device_id = id;
            version = main_version;
            boot_version = boot_loader_version;
            // Word 0 of a page is its size in words; word 1 >= 0 marks the unit calibrated.
            for (int page = 0; page < 2; page++)
            {
                eeprom[page] = new ushort[(eeprom_words + 3) / 4 * 4];
                eeprom[page][0] = (ushort)eeprom_words;
            }
        }

        // 255 and 0x101 are the master's own addresses and 0x100 its group; 0 is the modules' broadcast.
        public bool Reached(int to)
        {
            if (master) return to == 255 || to == 0x101 || to == 0x100;
            return to == node || to == 0;
        }

        public void Handle(int cmd, ulong[] packets, List<ulong> replies)
        {
            if (in_boot) Boot_Command(cmd, packets, replies);
            else Main_Command(cmd, packets[0], replies);
        }

        void Main_Command(int cmd, ulong v, List<ulong> replies)
        {
            if (silent && cmd != 56) return;
            int page = cmd >= 138 ? 1 : 0;
            switch (cmd)
            {
                case 0:   // broadcast "turn off unit"; the master does not take it
                    if (!master && v == 0x12340000) on = false;
                    break;
                case 1:
                    if (master) can0_disabled = (v & 1) != 0;
                    break;
                case 0x83:
                    if (master) replies.Add(can0_disabled ? 1UL : 0UL);
                    break;
                case 17:
                    replies.Add((ulong)(ushort)version << 32 | device_id);
                    break;
                case 20:
                    if (master) interface_mode = (v >> 32) == 2 ? 2 : 1;
                    break;
                case 22:
                    if (master) replies.Add((ulong)interface_mode);
                    break;
                case 27:
                    if (master) replies.Add(Read_Register((int)(v & 0xFFFF), (int)(v >> 16 & 0xFFFF)));
                    break;
                case 28:
                    if (master) Write_Register((int)(v & 0xFFFF), (int)(v >> 16 & 0xFFFF), (uint)(v >> 32));
                    break;
                case 30: case 138:
                    eeprom_write = new List<ushort>();
                    replies.Add(eeprom[page][0]);
                    break;
                case 31: case 139:
                    for (int k = 0; k < 4; k++) eeprom_write.Add((ushort)(v >> (16 * k)));
                    break;
                case 32: case 140:
                    for (int k = 0; k < 4; k++) eeprom_write.Add((ushort)(v >> (16 * k)));
                    eeprom[page] = eeprom_write.ToArray();
                    eeprom_write = new List<ushort>();
                    break;
                case 33: case 141:
                    eeprom_row = 0;
                    replies.Add(EEPROM_Row(page, eeprom_row++));
                    break;
                case 34: case 142:
                    replies.Add(EEPROM_Row(page, eeprom_row++));
                    break;
                case 45: case 50: case 52:
                    replies.Add((ulong)device_id << 32 | serial);
                    break;
                case 47:  // FDR erase (12) takes a second; status (2) is 0 once it is done
                    if (v == 12) fdr_erased_at = DateTime.Now.AddSeconds(1);
                    else if (v == 2) replies.Add(DateTime.Now < fdr_erased_at ? 1UL : 0UL);
                    break;
                case 51:
                    Write_Serial(v, replies);
                    break;
                case 53:
                    replies.Add(flags);
                    break;
                case 54:
                    flags &= (uint)v;
                    break;
                case 55: case 56:
                    if ((uint)v == 0 || (uint)v == serial) silent = cmd == 55;
                    break;
                case 77:
                    Enter_Boot();
                    break;
                case 99:
                    Run_Main();
                    break;
            }
        }

        void Boot_Command(int cmd, ulong[] packets, List<ulong> replies)
        {
            ulong v = packets[0];
            if (silent && cmd != 37) return;
            switch (cmd)
            {
                case 37:  // 0 releases every device on the ID; a serial selects that one, which answers 0
                    silent = v != 0 && (uint)v != serial;
                    if (v != 0 && !silent) replies.Add(0);
                    break;
                case 38:
                    caught = true;
                    break;
                case 39:
                    replies.Add((ulong)boot_version << 32);
                    break;
                case 40:  // a section header (address, length) starts its erase; a zero length asks the erase status
                    if ((v & 0xFFFFFFFF) == 0)
                    {
                        if (sections.Count == 0 || erase_polls == 0) replies.Add(0xABCDEF00);
                        else erase_polls--;
                    }
                    else
                    {
                        Start_Section((uint)(v >> 32), (int)(v & 0xFFFFFFFF));
                        if (boot_version == 0) replies.Add(0xABCDEF00);
                    }
                    break;
                case 41:  // each packet carries words 1, 0, 3, 2 from high to low
                    foreach (ulong p in packets)
                    {
                        block.Add((ushort)(p >> 32));
                        block.Add((ushort)(p >> 48));
                        block.Add((ushort)p);
                        block.Add((ushort)(p >> 16));
                    }
                    break;
                case 42:
                    replies.Add(Check_Block(false, 0));
                    break;
                case 142:
                    replies.Add(Check_Block(true, v));
                    break;
                case 43:
                    int total = 0;
                    bool complete = sections.Count > 0;
                    foreach (Section s in sections.Values)
                    {
                        total += s.written;
                        complete &= s.written == s.length;
                    }
                    replies.Add((ulong)total << 32 | (complete ? 0x50UL : 0));
                    break;
                case 44: case 99:
                    Run_Main();
                    break;
                case 45: case 50: case 52:
                    replies.Add((ulong)device_id << 32 | serial);
                    break;
                case 51:
                    Write_Serial(v, replies);
                    break;
            }
        }

        public void Zero_Version(bool boot_loader)
        {
            if (boot_loader) boot_version = 0;
            else version = 0;
        }

        void Write_Serial(ulong v, List<ulong> replies)
        {
            serial = (uint)v;
            device_id = (uint)(v >> 32);
            replies.Add((ulong)device_id << 32 | serial);
        }

        ulong Read_Register(int chn, int register)
        {
            if (chn == 0 && register == 0) return on ? 1UL : 0UL;
            if ((chn == 1 && register == 0) || (chn == 2 && register == 2)) return faults;
            if (chn == 1 && register == 0x1B) return (ulong)defaults_register;
            return 0;
        }

        // (1, 0, x) turns the unit off and clears the fault bits in x; (1, 0x1B, x) loads the factory
        // defaults (0x9ABC) or the saved defaults (0x5678), and 0 clears the register.
        void Write_Register(int chn, int register, uint value)
        {
            if (chn == 1 && register == 0)
            {
                on = false;
                faults &= ~value;
            }
            else if (chn == 1 && register == 0x1B)
                defaults_register = value == 0x9ABC || (value == 0x5678 && version >= 1340) ? 0x1111 : 0;
        }

        ulong EEPROM_Row(int page, int row)
        {
            ulong v = 0;
            for (int k = 0; k < 4; k++)
                if (row * 4 + k < eeprom[page].Length) v |= (ulong)eeprom[page][row * 4 + k] << (16 * k);
            return v;
        }

        void Enter_Boot()
        {
            in_boot = true;
            silent = caught = false;
            sections.Clear();
            current = null;
            block.Clear();
        }

        // The main firmware's version is word 0 of its data section at 0x3EC000.
        void Run_Main()
        {
            ushort programmed;
            if (in_boot && flash.TryGetValue(0x3EC000, out programmed)) version = programmed;
            in_boot = silent = false;
        }

        void Start_Section(uint address, int length)
        {
            for (uint a = address; a < address + (uint)length; a++) flash.Remove(a);
            current = new Section { address = address, length = length };
            sections[address] = current;
            block.Clear();
        }

        // Takes the words received since the last check as the next block of the section (64 words, or
        // what is left, with the last packet padded). A block that arrived whole and matches the four
        // 16-word CRCs sent goes to flash: result 1 with the two 32-word CRCs read back from flash.
        // Otherwise result 2 and the block is dropped, to be sent again. Bits 48-63 count the words.
        // With the 42 check (no CRCs) the reply is the 32-bit sum of the block's words.
        ulong Check_Block(bool crc, ulong crc_sent)
        {
            if (block.Count == 0) return last_check;   // the same check asked again
            int n = current == null ? 0 : Math.Min(64, current.length - current.written);
            ushort[] words = block.ToArray();
            block.Clear();
            if (n <= 0 || words.Length != (n + 3) / 4 * 4 || (crc && CRC_Slices(words, n, 16) != crc_sent))
                return last_check = (ulong)words.Length << 48 | 2UL << 32 | CRC_Slices(words, Math.Min(words.Length, 64), 32);
            ushort[] read_back = new ushort[n];
            uint sum = 0;
            for (int i = 0; i < n; i++)
            {
                uint address = current.address + (uint)(current.written + i);
                flash[address] = words[i];
                read_back[i] = flash[address];
                sum += read_back[i];
            }
            current.written += n;
            return last_check = crc ? (ulong)n << 48 | 1UL << 32 | CRC_Slices(read_back, n, 32) : sum;
        }

        // CRC-16/Modbus of each slice of the first n words (the last one may be short), each word fed
        // high byte first; slice i goes to bits 16i..16i+15, and slices past n are 0.
        static ulong CRC_Slices(ushort[] words, int n, int slice)
        {
            ulong result = 0;
            for (int i = 0; i * slice < n && i < 64 / slice; i++)
            {
                ushort crc = 0xFFFF;
                for (int j = i * slice; j < Math.Min(n, (i + 1) * slice); j++)
                    crc = CRC_Byte(CRC_Byte(crc, (byte)(words[j] >> 8)), (byte)words[j]);
                result |= (ulong)crc << (16 * i);
            }
            return result;
        }

        public static ushort CRC_Byte(ushort crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            return crc;
        }
    }
}
