using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PhoenixLibrary;
using Xunit;

namespace PhoenixTests
{
    /// <summary>
    /// Links two pseudo-terminals with socat and runs the meter stand-in on one end; the tests open
    /// the other end (PortName) as the program opens a serial port. A second pair has nothing on its
    /// far end (SilentPortName). Everything stops when the tests of the "Meter" collection are done.
    /// </summary>
    public sealed class MeterFixture : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "meter-" + Guid.NewGuid().ToString("N"));
        private readonly Process socat;
        private readonly Process silentSocat;
        private readonly Process standIn;

        public MeterFixture()
        {
            Directory.CreateDirectory(folder);
            string meterEnd = Path.Combine(folder, "meter");
            PortName = Path.Combine(folder, "program");
            SilentPortName = Path.Combine(folder, "silent");
            try
            {
                socat = Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", meterEnd, PortName));
                silentSocat = Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={0}.end", SilentPortName));
            }
            catch (Win32Exception e)
            {
                throw new InvalidOperationException("The meter tests need socat (apt-get install socat).", e);
            }
            for (int i = 0; i < 100 && !(File.Exists(meterEnd) && File.Exists(PortName) && File.Exists(SilentPortName)); i++)
            {
                Thread.Sleep(50);
            }

            string standInPath = typeof(MeterFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                                                       .First(attribute => attribute.Key == "MeterStandIn").Value;
            string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
            standIn = Start(dotnet, string.Format("\"{0}\" \"{1}\"", standInPath, meterEnd));
            Task<string> ready = standIn.StandardOutput.ReadLineAsync();
            if (!ready.Wait(TimeSpan.FromSeconds(30)) || ready.Result == null || !ready.Result.StartsWith("Listening"))
            {
                Dispose();
                throw new InvalidOperationException("The meter stand-in did not start.");
            }
        }

        /// <summary>
        /// The serial port the program opens.
        /// </summary>
        public string PortName { get; private set; }

        /// <summary>
        /// A serial port where no meter answers.
        /// </summary>
        public string SilentPortName { get; private set; }

        /// <summary>
        /// A PhoenixMeter opened on the stand-in, by default with the meter's factory settings.
        /// </summary>
        public PhoenixMeter Open(bool factorySettings = true)
        {
            var phoenixMeter = new PhoenixMeter();
            phoenixMeter.Open(new Channel_SerialPort(PortName));
            if (factorySettings)
            {
                phoenixMeter.Meter.SystemRestore();
            }
            return phoenixMeter;
        }

        private static Process Start(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            return Process.Start(start);
        }

        public void Dispose()
        {
            foreach (var process in new[] { standIn, socat, silentSocat })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            Directory.Delete(folder, true);
        }
    }

    [CollectionDefinition("Meter")]
    public class MeterCollection : ICollectionFixture<MeterFixture>
    {
    }
}
