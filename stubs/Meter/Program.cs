// Stands in for the meter: a device on a serial line that answers the command set documented at
// the top of PhoenixLibrary/src/SCPI.cs, keeping real state. Run it as
//   MeterStandIn <serial port> [--sensor NONE|THERMO|PMPRO|PYRO|OPTICAL|QUAD]
// It prints "Listening on <port>" once the port is open, and ends when the line goes away.
//
// The commands live in a table (StandInMeter.commands). This file and Settings.cs hold identity,
// sensor, settings, status and faults; the acquisition's commands register themselves from another
// file of the stand-in by implementing the partial method RegisterAcquisitionCommands.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace MeterStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: MeterStandIn <serial port> [--sensor TYPE]");
                return 2;
            }
            int sensorOption = Array.IndexOf(args, "--sensor");
            string sensor = sensorOption >= 0 && sensorOption + 1 < args.Length ? args[sensorOption + 1] : "PMPRO";

            using (var port = new SerialPort(args[0], 115200, Parity.None, 8, StopBits.One))
            {
                port.NewLine = "\n";
                port.Encoding = Encoding.UTF8;
                port.Open();
                var meter = new StandInMeter(sensor, port.WriteLine);
                Console.WriteLine("Listening on " + args[0]);
                while (true)
                {
                    string line;
                    try
                    {
                        line = port.ReadLine();
                    }
                    catch (TimeoutException)
                    {
                        continue;
                    }
                    catch (Exception e) when (e is IOException || e is InvalidOperationException)
                    {
                        // The other end of the line is gone.
                        return 0;
                    }
                    meter.Handle(line);
                }
            }
        }
    }

    /// <summary>
    /// A command the meter refuses, answered as "ERR code,message".
    /// </summary>
    public class Refusal : Exception
    {
        public Refusal(int code, string message)
            : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    /// <summary>
    /// The meter's state and its command table.
    /// </summary>
    public partial class StandInMeter
    {
        private readonly Dictionary<string, Func<string[], string>> commands = new Dictionary<string, Func<string[], string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Action<string> send;

        public StandInMeter(string sensor, Action<string> send)
        {
            this.send = send;
            RegisterSettingCommands();
            RegisterAcquisitionCommands();
            AttachSensor(sensor);
        }

        partial void RegisterAcquisitionCommands();

        /// <summary>
        /// Sends a line to the program.
        /// </summary>
        public void Send(string line)
        {
            send(line);
        }

        /// <summary>
        /// Answers one line. A handler that returns null has answered by itself.
        /// </summary>
        public void Handle(string line)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                return;
            }
            int space = line.IndexOf(' ');
            string header = space < 0 ? line : line.Substring(0, space);
            string[] parameters = space < 0 ? new string[0] : line.Substring(space + 1).Split(',').Select(p => p.Trim()).ToArray();
            string answer;
            Func<string[], string> handler;
            if (!commands.TryGetValue(header, out handler))
            {
                answer = "ERR 100,Unknown command " + header;
            }
            else
            {
                try
                {
                    answer = handler(parameters);
                }
                catch (Refusal refusal)
                {
                    answer = string.Format("ERR {0},{1}", refusal.Code, refusal.Message);
                }
            }
            if (answer != null)
            {
                Send(answer);
            }
        }

        /// <summary>
        /// Registers a query "header?" and, when set is given, the command "header value".
        /// </summary>
        public void Register(string header, Func<string> query, Action<string[]> set = null)
        {
            if (query != null)
            {
                commands[header + "?"] = parameters => query();
            }
            if (set != null)
            {
                commands[header] = parameters =>
                {
                    if (parameters.Length == 0 || parameters[0].Length == 0)
                    {
                        throw new Refusal(101, header + " needs a value");
                    }
                    set(parameters);
                    return "OK";
                };
            }
        }
    }
}
