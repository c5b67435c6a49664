using System.Linq;
using DeviceCommunication;

namespace DCRegen.Models
{
    /// <summary>
    /// Gives the SCPI header of a program command from the model's command table, addressed to a
    /// chassis: the number goes before the first ':' ("sour:volt?" to chassis 2 is "sour2:volt?"),
    /// and before the '?' of a common query ("*idn?" is "*idn2?"). A command the table lacks gives
    /// an empty string.
    /// </summary>
    public static class SCPICommandNames
    {
        public static string GetSCPICommand(CommandNames command, ProductSimulationParameters deviceParams, int chassisAddress)
        {
            return AddChassis(Find(command, deviceParams)?.GetSCPICommand, chassisAddress);
        }

        public static string SetSCPICommand(CommandNames command, ProductSimulationParameters deviceParams, int chassisAddress)
        {
            return AddChassis(Find(command, deviceParams)?.SetSCPICommand, chassisAddress);
        }

        private static ProductSimulationParametersSimulationParameter Find(CommandNames command, ProductSimulationParameters deviceParams)
        {
            string name = command.ToString();
            return deviceParams?.SimulationParameter.FirstOrDefault(x => x.ParameterName == name);
        }

        private static string AddChassis(string header, int chassisAddress)
        {
            if (string.IsNullOrEmpty(header))
            {
                return string.Empty;
            }

            int colon = header.IndexOf(':');
            if (colon > 0)
            {
                return header.Insert(colon, chassisAddress.ToString());
            }

            int query = header.IndexOf('?');
            if (header.StartsWith("*") && query > 0)
            {
                return header.Insert(query, chassisAddress.ToString());
            }

            return header;
        }
    }
}
