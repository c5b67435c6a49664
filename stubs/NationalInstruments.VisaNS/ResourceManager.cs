// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS), which no registry serves here: only the members that DeviceCommunication calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NationalInstruments.VisaNS
{
    /// <summary>
    /// Finds and opens resources. Only raw TCP sockets ("TCPIP[n]::host::port::SOCKET") and serial
    /// ports ("ASRLn::INSTR") can be opened; VXI-11 ("TCPIP[n]::host[::name]::INSTR") and GPIB
    /// ("GPIBn::addr::INSTR") have no driver here and fail as a missing resource.
    /// Serial mapping: ASRLn is COMn on Windows and /dev/ttyS(n-1) elsewhere.
    /// </summary>
    public class ResourceManager
    {
        private static readonly ResourceManager localManager = new ResourceManager();

        private static readonly Regex socketName = new Regex(@"^TCPIP(\d*)::([^:]+)::(\d+)::SOCKET$", RegexOptions.IgnoreCase);
        private static readonly Regex instrName = new Regex(@"^TCPIP(\d*)::([^:]+)(::[^:]+)?::INSTR$", RegexOptions.IgnoreCase);
        private static readonly Regex gpibName = new Regex(@"^GPIB(\d*)::(\d+)(::\d+)?::INSTR$", RegexOptions.IgnoreCase);
        private static readonly Regex serialName = new Regex(@"^ASRL(\d+)::INSTR$", RegexOptions.IgnoreCase);

        private ResourceManager()
        {
        }

        /// <summary>
        /// Returns the one resource manager of the process.
        /// </summary>
        public static ResourceManager GetLocalManager()
        {
            return localManager;
        }

        /// <summary>
        /// Lists the serial ports of the machine as "ASRLn::INSTR" that match the VISA expression
        /// ('?' is any one character, '*' repeats the one before, so "?*" matches all). Ports whose
        /// names do not map to a number (for example /dev/ttyUSB0) are left out. Returns an empty
        /// array when there are none.
        /// </summary>
        public string[] FindResources(string expression)
        {
            StringBuilder pattern = new StringBuilder("^");
            foreach (char c in expression ?? "?*")
            {
                pattern.Append(c == '?' ? "." : c == '*' ? "*" : Regex.Escape(c.ToString()));
            }
            pattern.Append('$');
            Regex filter = new Regex(pattern.ToString(), RegexOptions.IgnoreCase);

            string[] portNames;
            try
            {
                portNames = SerialPort.GetPortNames();
            }
            catch (Exception)
            {
                portNames = new string[0];
            }

            List<string> resources = new List<string>();
            foreach (string portName in portNames)
            {
                int number = SerialSession.PortNumber(portName);
                string resource = "ASRL" + number.ToString(CultureInfo.InvariantCulture) + "::INSTR";
                if (number > 0 && !resources.Contains(resource) && filter.IsMatch(resource))
                {
                    resources.Add(resource);
                }
            }
            return resources.OrderBy(r => r.Length).ThenBy(r => r, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Opens a session to the resource. A TcpipSocket connects at once, within the default
        /// timeout of 2000 ms.
        /// </summary>
        public Session Open(string resourceName)
        {
            string name = (resourceName ?? string.Empty).Trim();
            Match match = socketName.Match(name);
            if (match.Success)
            {
                return new TcpipSocket(name, InterfaceNumber(match.Groups[1].Value), match.Groups[2].Value, int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture));
            }
            match = serialName.Match(name);
            if (match.Success)
            {
                return new SerialSession(name, int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
            }
            if (instrName.IsMatch(name) || gpibName.IsMatch(name))
            {
                throw new VisaException(VisaException.ResourceNotFound, "Resource not found: " + name + " (no VXI-11 or GPIB driver in this stand-in).");
            }
            throw new VisaException(VisaException.InvalidResourceName, "Invalid resource name: " + name);
        }

        private static short InterfaceNumber(string digits)
        {
            return string.IsNullOrEmpty(digits) ? (short)0 : short.Parse(digits, CultureInfo.InvariantCulture);
        }
    }
}
