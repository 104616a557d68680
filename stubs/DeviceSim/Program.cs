// A plain stand-in for the power units (a master with its modules) that the loader updates, for
// running the loader without hardware. It serves the master's Ethernet port and the CAN bus (through
// the LAWICEL stand-in) until it is stopped.
//   mono DeviceSim.exe [--address 127.0.0.1] [--tcp-port 502] [--can-port 503] [--modbus-tcp]
//                      [--eeprom-words 16] [--trace]
// --modbus-tcp starts the master in protocol 2 (Modbus-TCP) framing instead of protocol 3 (ModBus-RTU
// over TCP). --eeprom-words is the size of each EEPROM page, which must match the EEPROM structure
// files (16 for src/Calibration Files/*_eeprom_struct.csv). --trace prints each request and its reply.
using System;
using System.Net;
using System.Threading;

namespace DeviceSim
{
    static class Program
    {
        static int Main(string[] args)
        {
            IPAddress address = IPAddress.Loopback;
            int tcp_port = 502, can_port = 503, eeprom_words = 16;
            bool modbus_tcp = false, trace = false;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--address": address = IPAddress.Parse(args[++i]); break;
                        case "--tcp-port": tcp_port = int.Parse(args[++i]); break;
                        case "--can-port": can_port = int.Parse(args[++i]); break;
                        case "--eeprom-words": eeprom_words = int.Parse(args[++i]); break;
                        case "--modbus-tcp": modbus_tcp = true; break;
                        case "--trace": trace = true; break;
                        default: throw new ArgumentException(args[i]);
                    }
                }
            }
            catch (Exception)
            {
                Console.Error.WriteLine("usage: DeviceSim.exe [--address A] [--tcp-port N] [--can-port N] [--modbus-tcp] [--eeprom-words N] [--trace]");
                return 2;
            }
            Simulator simulator = new Simulator(address, tcp_port, can_port, modbus_tcp, eeprom_words) { trace = trace };
            simulator.Start();
            Console.WriteLine("DeviceSim: {0} port {1} ({2}), CAN on port {3}", address, tcp_port,
                modbus_tcp ? "Modbus-TCP" : "ModBus-RTU over TCP", can_port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
