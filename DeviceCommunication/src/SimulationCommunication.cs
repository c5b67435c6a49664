/*
 * Stands in for a real instrument by answering SCPI text commands from a parameter table loaded
 * from an XML file, so callers of IDeviceCommunication can run without hardware. SetPowerModel
 * must run first to load the table for a model; until then QueryString answers with an empty
 * string. WriteString stores arguments into entries matched by their set command and applies a few
 * cross-entry side effects. QueryString normalises the text, forwards any non-query parts of a ';'
 * list to WriteString and answers queries from entries matched by their get command, adding random
 * noise to some measured values. Both share the entries' Value fields as device state, and the
 * finalizer clears those values and writes the table back to its file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tftp.Net;
using DeviceCommunication.Exceptions;
using NationalInstruments.VisaNS;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace DeviceCommunication
{
    /// <summary>
    /// Communication
    /// </summary>
    public class SimulationCommunication : IDeviceCommunication
    {
        private ConnectionSettings connectionSettings;
        /// <summary>
        /// Static, so one status is shared by every instance of this class; DisConnect writes it
        /// and ConnectionStatus reads it.
        /// </summary>
        private static DeviceConnectionStatus connectionStatus;
        private double multiplicationFactor = 1;
        /// <summary>
        /// Lets one QueryString call run at a time; WriteString does not take it, so QueryString
        /// can call WriteString while holding it without blocking itself.
        /// </summary>
        SemaphoreSlim _readSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Product loaded by SetPowerModel or LoadSimulationData; SaveSimulationData writes this
        /// object back to disk.
        /// </summary>
        Product productParams;
        /// <summary>
        /// Parameter table used as device state: entries carry a get command, a set command, a
        /// current Value and a DefaultValue, and an empty Value means the default has not been
        /// taken yet. Null until a model is loaded.
        /// </summary>
        ProductSimulationParameters simParams;
        /// <summary>
        /// Model info given to SetPowerModel; it also selects the XML file that SaveSimulationData
        /// writes.
        /// </summary>
        DeviceIdentificationInfo deviceIdentificationInfo;
        /// <summary>
        /// Runs from the first whm:etim? query onward, and later queries report its total elapsed
        /// time.
        /// </summary>
        private Stopwatch timerWhm = new Stopwatch();
        private double transientDwellTime = 0;
        /// <summary>
        /// Stopped by the abort command and by changeBusyState, which first sets the trigger state
        /// to idle.
        /// </summary>
        System.Timers.Timer transientTimer;
        /// <summary>
        /// Reported by GetHardWareInterfaceName; null until DisConnect sets it to "None".
        /// </summary>
        private string hardWareInterfaceName;
        /// <summary>
        /// Loads no table, so queries and writes have nothing to work on until SetPowerModel runs.
        /// </summary>
        public SimulationCommunication() 
        { 
        }

        /// <summary>
        /// Finalizer; SaveSimulationData clears every stored Value before saving, so the file ends
        /// up holding empty values and the next load starts from defaults.
        /// </summary>
        ~SimulationCommunication()
        {
            SaveSimulationData();
        }
        /// <summary>
        /// MaxCurrentDeratingPercentage
        /// </summary>
        public double MaxCurrentDeratingPercentage
        {
            get
            {
                // Uses double.Parse, so it throws when no table is loaded or the text is not a
                // number; GetMultiplicationFactor reads the same text without throwing.
                return double.Parse(simParams.MaxCurrrentDeratingPercent);
            }
        }
        /// <summary>
        /// ConnectionStatus
        /// </summary>
        public DeviceConnectionStatus ConnectionStatus
        {
            get
            {
                 return connectionStatus;
            }
        }

        /// <summary>
        /// Success - Device DisConnected
        /// </summary>
        /// <returns></returns>
        public void DisConnect()
        {
            // Writes the static status, so every instance reports NotConnected afterwards.
            connectionStatus = DeviceConnectionStatus.NotConnected;
            hardWareInterfaceName = "None";
        }


        /// <summary>
        /// Placeholder: any byte query gets a one-byte array holding zero.
        /// </summary>
        public byte[] QueryByteArray(byte[] dataToRead)
        {
            return new byte[1];

        }

        /// <summary>
        /// Answers one SCPI line, possibly several ';'-separated commands, from the table. Any
        /// exception inside, including a DeviceWriteException from a forwarded write, is swallowed,
        /// and the caller gets the text "Error: Undefined Header" instead. With several queries,
        /// the last one that sets a reply decides the result.
        /// </summary>
        public string QueryString(string dataToRead, bool errorCheck = false)
        {
            // Taken before the try, so the finally only releases a semaphore this call actually
            // holds.
            _readSemaphore.Wait();
            try
            {
                int i;
                // Source of the noise added to measured values below.
                Random rand = new Random();
                // Lower-casing lets the lookups below match lower-case command text; the newline
                // is removed so "meas:volt?\n" finds the same entry as "meas:volt?".
                dataToRead = dataToRead.ToLowerInvariant();
                dataToRead = dataToRead.Replace("\n", String.Empty);
                // Strips the digits directly before the first colon, one per pass: "sour12:volt?"
                // becomes "sour1:volt?", then "sour:volt?", and the loop ends once the character
                // before the colon is not a digit. A colon at position 0 ends the loop at once, so
                // ":sour1:volt?" keeps its digit.
                if (dataToRead.Contains(":") || dataToRead.Contains("*"))
                {
                    bool sourceCheck = false;
                    do
                    {
                        if (dataToRead.IndexOf(':') > 0 && char.IsDigit(dataToRead[dataToRead.IndexOf(':') - 1]))
                        {

                            // For an "arra:mod" command every digit in the whole string is
                            // dropped, not just those before the colon; "arra2:mod?" becomes
                            // "arra:mod?".
                            if (dataToRead.Contains("arra:mod"))
                            {
                                string[] words = dataToRead.Split(" ");
                                string temp = "";
                                foreach (var c in dataToRead)
                                {
                                    if (!char.IsDigit(c))
                                        temp = temp + c;
                                }
                                dataToRead = temp;
                            }
                            else
                            {
                                // Removes one digit; the do-while then tests again for another
                                // digit.
                                dataToRead = dataToRead.Remove(dataToRead.IndexOf(':') - 1, 1);

                            }
                        }
                        else
                        {
                            // Common commands starting with "*" have a chassis digit before "?"
                            // removed once ("*idn1?" is looked up as "*idn?") and the loop ends;
                            // one without that digit, or without "?", is kept as it is.
                            if (dataToRead.Contains("*"))
                            {
                                if (dataToRead.IndexOf('?') > 0 && char.IsDigit(dataToRead[dataToRead.IndexOf('?') - 1]))
                                {
                                    dataToRead = dataToRead.Remove(dataToRead.IndexOf('?') - 1, 1);
                                }
                                break;
                            }
                            else
                            {
                                // There is neither a digit before the colon nor a '*', so
                                // normalisation is finished.
                                sourceCheck = true;
                            }
                        }

                    } while (sourceCheck == false);
                }

                // Parts are handled in order, and retValue is shared across them.
                string[] scpiCommand = dataToRead.Split(';');

                string retValue = string.Empty;

                // Without a loaded table nothing is looked up, and the call returns an empty
                // string.
                if (simParams != null)
                {

                    for (i = 0; i < scpiCommand.Count(); i++)
                    {

                        // Leading colons are dropped so ":meas:volt?" and "meas:volt?" find the
                        // same entry.
                        scpiCommand[i] = scpiCommand[i].TrimStart(':');

                        // Parts without '?' are applied as writes; a DeviceWriteException from an
                        // unknown set command ends the whole call with the error text.
                        if (!scpiCommand[i].Contains("?"))
                        {
                            this.WriteString(scpiCommand[i]);

                        }


                        else
                        {

                            IEnumerable<ProductSimulationParametersSimulationParameter> productList = null;

                            // Any fault-status query, with or without trailing text, is answered
                            // from the "syst:faul:stat?" entry; other queries need an exact match
                            // on the lower-cased get command.
                            if (scpiCommand[i].StartsWith("syst:faul:stat?"))
                            {
                                productList = simParams.SimulationParameter.Where(x => x.GetSCPICommand.ToLower() == "syst:faul:stat?");
                            }
                            else
                            {
                                productList = simParams.SimulationParameter.Where(x => x.GetSCPICommand.ToLower() == scpiCommand[i]);
                            }

                            // Only the first matching entry is used. Its Value is returned when
                            // set; otherwise its DefaultValue is returned and also stored, so
                            // later queries and the measurement cases below see it as set.
                            foreach (var enteredList in productList.ToList())
                            {

                                if (enteredList.Value != string.Empty)
                                {
                                    retValue = enteredList.Value;

                                    break;
                                }

                                retValue = enteredList.DefaultValue;
                                enteredList.Value = retValue;
                                break;
                            }

                            // These cases override the table answer for commands whose reply
                            // depends on other entries. Their lookups compare GetSCPICommand
                            // without lower-casing, so those entries must be stored in lower case
                            // to be found.
                            switch (scpiCommand[i].Trim(' '))
                            {
                                case "*idn?":
                                    // The reply is a fixed identification text followed by the
                                    // table's Model.
                                    retValue = "Cyrivik Programmable Power, " + simParams.Model.ToString();
                                    break;
                                case "meas:volt?":

                                    // Answers only while the first "outp:stat?" entry reads ON in
                                    // any case; with output off, the table answer from above
                                    // stands. A table without an "outp:stat?" entry makes [0]
                                    // throw, and the call returns the error text.
                                    if (simParams.SimulationParameter.Where(x => x.GetSCPICommand == "outp:stat?").ToArray()[0].Value.ToUpper() == "on".ToUpper())
                                    {
                                        foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "sour:volt?").ToList())
                                        {
                                            // An empty set voltage is filled with its default but
                                            // gives no reply on this pass. So with one sour:volt?
                                            // entry, the first read after loading returns the
                                            // table answer for meas:volt?, and later reads return
                                            // the set voltage.
                                            if (enteredList.Value == "")
                                            {
                                                enteredList.Value = enteredList.DefaultValue;
                                            }
                                            else if (simParams.SimulationParameter.Where(x => x.GetSCPICommand == "syst:operating:mode?").ToArray()[0].Value.ToUpper() == "batsim".ToUpper())
                                            {
                                                // When the first syst:operating:mode? entry reads
                                                // BATSIM, the reading is the set voltage plus noise
                                                // in [0, 0.2), rounded to three places: a set value
                                                // of 12 and a draw of 0.5 give 12.1.
                                                double add = rand.NextDouble() * (0.200);
                                                retValue = (Math.Round(double.Parse(enteredList.Value) + add, 3)).ToString();
                                                break;
                                            }
                                            else
                                            {
                                                // In any other mode the set voltage is returned
                                                // without noise.
                                                retValue = enteredList.Value;
                                                break;
                                            }
                                        }
                                    }
                                    break;

                                case "pons:volt?":
                                case "sour:volt":
                                    // Returns the set voltage; an empty one is only filled with
                                    // its default on this pass, so retValue keeps the table answer
                                    // found above.
                                    foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "sour:volt?").ToList())
                                    {
                                        if (enteredList.Value == "")
                                        {
                                            enteredList.Value = enteredList.DefaultValue;
                                        }
                                        else
                                        {
                                            retValue = enteredList.Value;
                                            break;
                                        }
                                    }
                                    break;

                                case "meas:curr?":
                                    if (simParams.SimulationParameter.Where(x => x.GetSCPICommand == "outp:stat?").ToArray()[0].Value.ToUpper() == "on".ToUpper())
                                    {
                                        foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "sour:curr?").ToList())
                                        {
                                            if (enteredList.Value == "")
                                            {
                                                enteredList.Value = enteredList.DefaultValue;
                                            }
                                            else
                                            {
                                                // Unlike voltage, current always gets noise,
                                                // whatever the mode: 5 and a draw of 0.25 give 5.05.
                                                double add = rand.NextDouble() * (0.200);
                                                retValue = (Math.Round(double.Parse(enteredList.Value) + add, 3)).ToString();
                                                break;
                                            }
                                        }
                                    }
                                    break;

                                case "pons:curr?":
                                case "sour:curr":
                                    foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "sour:curr?").ToList())
                                    {
                                        if (enteredList.Value == "")
                                        {
                                            enteredList.Value = enteredList.DefaultValue;
                                        }
                                        // Here the reply is taken after the default is filled, so
                                        // even the first read returns the set current or its
                                        // default.
                                        retValue = enteredList.Value;
                                    }
                                    break;
                                case "meas:pow?":
                                    {
                                        if (simParams.SimulationParameter.Where(x => x.GetSCPICommand == "outp:stat?").ToArray()[0].Value.ToUpper() == "on".ToUpper())
                                        {
                                            double volt = 0.0;
                                            double current = 0.0;

                                            foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "sour:volt?").ToList())
                                            {
                                                if (enteredList.Value == "")
                                                {
                                                    enteredList.Value = enteredList.DefaultValue;
                                                }
                                                else
                                                {
                                                    volt = Math.Round(double.Parse(enteredList.Value), 3);

                                                    break;
                                                }
                                            }
                                            foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "sour:curr?").ToList())
                                            {
                                                if (enteredList.Value == "")
                                                {
                                                    enteredList.Value = enteredList.DefaultValue;
                                                }
                                                else
                                                {
                                                    current = Math.Round(double.Parse(enteredList.Value), 3);
                                                    break;
                                                }
                                            }
                                            double add = rand.NextDouble() * (0.200);
                                            // Product of set voltage and current plus noise,
                                            // divided by 1000 and rounded to three places: 48 and
                                            // 10 with a draw of 0.5 give (480 + 0.1) / 1000 =
                                            // 0.4801, reported as 0.48. A value that was just
                                            // filled from its default counts as 0 for that read.
                                            retValue = (Math.Round(((volt * current) + add) / 1000, 3)).ToString();
                                        }
                                        break;
                                    }
                                // Only fills an empty entry with its default; the reply is the
                                // table answer found by the lookup above.
                                case "meas:soc?":
                                    if (simParams.SimulationParameter.Where(x => x.GetSCPICommand == "outp:stat?").ToArray()[0].Value.ToUpper() == "on".ToUpper())
                                    {
                                        foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "meas:soc?").ToList())
                                        {
                                            if (enteredList.Value == "")
                                            {
                                                enteredList.Value = enteredList.DefaultValue;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                // Handled like meas:soc?, for the meas:aho? entry.
                                case "meas:aho?":
                                    if (simParams.SimulationParameter.Where(x => x.GetSCPICommand == "outp:stat?").ToArray()[0].Value.ToUpper() == "on".ToUpper())
                                    {
                                        foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "meas:aho?").ToList())
                                        {
                                            if (enteredList.Value == "")
                                            {
                                                enteredList.Value = enteredList.DefaultValue;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                // Handled like meas:soc?, for the meas:who? entry.
                                case "meas:who?":
                                    if (simParams.SimulationParameter.Where(x => x.GetSCPICommand == "outp:stat?").ToArray()[0].Value.ToUpper() == "on".ToUpper())
                                    {
                                        foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "meas:who?").ToList())
                                        {
                                            if (enteredList.Value == "")
                                            {
                                                enteredList.Value = enteredList.DefaultValue;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    break;

                                case "whm:etim?":
                                    // Start has no effect while the stopwatch already runs, so the
                                    // first query starts the clock and later ones read the running
                                    // total.
                                    timerWhm.Start();
                                    String[] subDateTime = (timerWhm.Elapsed.ToString()).Split(':');
                                    // The TimeSpan text "hh:mm:ss.fffffff" is reshaped into
                                    // comma-separated hours, minutes, seconds and the last three
                                    // fraction digits: 01:02:03.1234567 gives "01,02,03,567".
                                    // Days, when present, stay in the hours field as "d.hh".
                                    retValue = subDateTime[0] + "," + subDateTime[1] + ',' + ((subDateTime[2].Split('.'))[0]) + "," + ((subDateTime[2].Split('.'))[1]).Substring(4);
                                    break;
                            }
                        }

                    }

                }

                return retValue;

            }
            catch
            {
                
            }
            finally
            {
                // Released on every path, including after a swallowed exception, so later queries
                // are not blocked.
                _readSemaphore.Release();
            }
            // Reached only when the try threw.
            return "Error: Undefined Header";
        }

        /// <summary>
        /// Placeholder; the count is ignored.
        /// </summary>
        public byte[] QueryByteArray(byte[] dataToRead, int countToRead)
        {
            return new byte[1];

        }

        public string QueryString(string dataToRead, int countToRead, bool errorCheck = false)
        {

            return String.Empty;
        }


        /// <summary>
        /// Reads return fixed placeholders: a one-byte zero array here, and empty strings in the
        /// string overloads.
        /// </summary>
        public byte[] ReadByteArray()
        {
            return new byte[1];
        }


        public byte[] ReadByteArray(int countToRead)
        {
            return new byte[1];
        }


        public string ReadString()
        {
            return String.Empty;
        }


        public string ReadString(int countToRead)
        {
            return String.Empty;
        }
        /// <summary>
        /// WriteByteArray
        /// </summary>
        /// <param name="data"></param>
        public void WriteByteArray(byte[] data)
        {
        }

        /// <summary>
        /// WriteString
        /// </summary>
        /// <param name="data"></param>
        public void WriteString(string data, bool errorCheck = false)
        {
            // Normalises only the text before any ';'. For "arra:mod", the digits of the first
            // word are dropped and only the first argument is kept ("arra1:mod 3" becomes
            // "arra:mod 3"). Otherwise one digit before the first colon is removed ("sour1:volt
            // 12" becomes "sour:volt 12"), whereas QueryString removes every such digit.
            if (data.Contains(':'))
            {
                if (data.Contains("arra:mod"))
                {
                    string[] words = data.Split(" ");
                    string temp = "";
                    foreach (var c in words[0].ToString())
                    {
                        if (!char.IsDigit(c))
                            temp = temp + c;
                    }
                    data = temp + " " + words[1];
                }
                else
                {
                    if (data.IndexOf(':') > 0 && Char.IsDigit(data[data.IndexOf(':') - 1]))
                    {
                        data = data.Remove(data.IndexOf(':') - 1, 1);
                    }
                }
            }
            // Lower-cased after digit removal; the set-command comparisons below also lower-case
            // both sides.
            data = data.ToLowerInvariant();
            string[] writeLines = data.Split(';');
            for (int j = 0; j < writeLines.Count(); j++)
            {
                // The token count picks the branch: two tokens are a command with one argument,
                // more than two a command with extra arguments, and one a bare command. Repeated
                // spaces add empty tokens and change the count.
                string[] scpiData = writeLines[j].Split(' ');
                if (scpiData.Length == 2)
                {
                    // Without a loaded table, a command with one argument is silently ignored.
                    if (simParams != null)
                    {
                        scpiData[0] = scpiData[0].TrimStart(':');

                        // Every entry whose set command matches takes the argument; an unknown
                        // command throws DeviceWriteException, which QueryString turns into its
                        // error text.
                        var foundList = simParams.SimulationParameter.Where(x => x.SetSCPICommand.ToLowerInvariant() == scpiData[0].ToLowerInvariant());
                        if (foundList.Count() > 0)
                        {
                            foreach (var enteredList in foundList.ToList())
                            {
                                enteredList.Value = scpiData[1];
                            }
                        }
                        else
                        {
                            throw new DeviceWriteException() { Message = "Write Operation failed" };

                        }
                        switch (scpiData[0].Trim(' '))
                        {
                            // Adding a test also appends its name to the catalogue answered by
                            // batt:test:cat?, so "T1" plus "T2" becomes "T1,T2". An empty
                            // catalogue starts from its DefaultValue, with no comma.
                            case "batt:test:add":
                                // for batt:test:add
                                foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "batt:test:cat?").ToList())
                                {
                                    if (enteredList.Value == "")
                                    {
                                        enteredList.Value = enteredList.DefaultValue + scpiData[1];
                                    }
                                    else
                                    {
                                        enteredList.Value = enteredList.Value + "," + scpiData[1];
                                    }
                                }
                                break;
                            case "batt:prof:add":
                                // Same appending for battery profiles, into the batt:prof:type?
                                // entry.
                                foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "batt:prof:type?").ToList())
                                {
                                    if (enteredList.Value == "")
                                    {
                                        enteredList.Value = enteredList.DefaultValue + scpiData[1];
                                    }
                                    else
                                    {
                                        enteredList.Value = enteredList.Value + "," + scpiData[1];
                                    }
                                }
                                break;
                            case "outp:prog:type":
                                // Keeps the fold-back entry in step with the programming type:
                                // voltage gives CV/CC, anything else CC/CV. The type is read back
                                // through the outp:prog:type? entry, so the new value shows only
                                // if that entry is the one the set command just updated.
                                foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "outp:prog:type?").ToList())
                                {
                                    if (enteredList.Value.ToLower() == "voltage")
                                    {
                                        foreach (var enteredList1 in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "outp:prot:fold?").ToList())
                                        {
                                            enteredList1.Value = "CV/CC";
                                        }
                                    }
                                    else
                                    {
                                        foreach (var enteredList1 in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "outp:prot:fold?").ToList())
                                        {
                                            enteredList1.Value = "CC/CV";
                                        }
                                    }
                                }
                                break;
                            case "cal:init:outp:prog:type":
                                // Same rule for the calibration copies of these two entries.
                                foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "cal:init:outp:prog:type?").ToList())
                                {
                                    if (enteredList.Value.ToLower() == "voltage")
                                    {
                                        foreach (var enteredList1 in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "cal:init:outp:prot:fold?").ToList())
                                        {
                                            enteredList1.Value = "CV/CC";
                                        }
                                    }
                                    else
                                    {
                                        foreach (var enteredList1 in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "cal:init:outp:prot:fold?").ToList())
                                        {
                                            enteredList1.Value = "CC/CV";
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                else if (scpiData.Length >= 2)
                {
                    // With more than two tokens, matching entries take only the first argument,
                    // and an unknown command is ignored rather than throwing.
                    if (simParams != null)
                    {
                        scpiData[0] = scpiData[0].TrimStart(':');


                        foreach (var enteredList in simParams.SimulationParameter.Where(x => x.SetSCPICommand.ToLowerInvariant() == scpiData[0].ToLowerInvariant()).ToList())
                        {
                            enteredList.Value = scpiData[1];
                        }

                        switch (scpiData[0].Trim(' '))
                        {
                            // A current ramp also moves the set current, so later sour:curr? and
                            // meas:curr? reads report the ramp's first argument.
                            case "sour:curr:ramp":
                                foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "sour:curr?").ToList())
                                {
                                    enteredList.Value = scpiData[1];
                                }
                                break;
                            // Likewise, a voltage ramp moves the set voltage that sour:volt? and
                            // meas:volt? report.
                            case "sour:volt:ramp":
                                foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "sour:volt?").ToList())
                                {
                                    enteredList.Value = scpiData[1];
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // A bare batt:prof:save appends the selected profile from batt:prof:sel? to
                    // the charge catalogue, or to the discharge catalogue when batt:prof:type?
                    // reads DISCHARGE. It needs a loaded table. Because this check sits outside
                    // the chain below, the command then also reaches the generic lookup and throws
                    // unless some entry has it as a set command.
                    if (writeLines[j].Trim(' ') == "batt:prof:save") //for batt:prof:save
                    {
                        var filterBattProfType = simParams.SimulationParameter.Where(x => x.GetSCPICommand == "batt:prof:type?");
                        var filterBattProfSelect = simParams.SimulationParameter.Where(x => x.GetSCPICommand == "batt:prof:sel?");
                        var filterBattProfType1 = simParams.SimulationParameter.Where(x => x.GetSCPICommand == "batt:prof:char:cat?");

                        foreach (var enteredList in filterBattProfType.ToList())
                        {
                            if (enteredList.Value.ToUpper() == "DISCHARGE")
                            {
                                filterBattProfType1 = simParams.SimulationParameter.Where(x => x.GetSCPICommand == "batt:prof:dischar:cat?");
                            }

                            foreach (var enteredList1 in filterBattProfSelect.ToList())
                            {
                                // Nothing is appended while no profile is selected.
                                if (enteredList1.Value != "")
                                {
                                    foreach (var enteredList2 in filterBattProfType1.ToList())
                                    {
                                        if (enteredList2.Value == "")
                                        {
                                            enteredList2.Value = enteredList2.DefaultValue + enteredList1.Value;
                                        }
                                        else
                                        {
                                            enteredList2.Value = enteredList2.Value + "," + enteredList1.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // abort stops a pending transient and marks the trigger state idle; with no
                    // timer it does nothing.
                    if (scpiData[0].ToLowerInvariant() == "abort")
                    {
                        if (transientTimer != null)
                        {
                            transientTimer.Stop();
                            changeBusyState();
                        }
                    }
                    else if (scpiData[0].ToLowerInvariant() == "*rst")
                    {
                    }
                    else if (scpiData[0].ToLowerInvariant().Contains("*cls"))
                    {
                        // *cls, matched as a substring, resets the fault status and the LED state
                        // to 0x0.
                        foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "syst:faul:stat?").ToList())
                        {
                            enteredList.Value = "0x0";
                        }
                        foreach (var enteredList in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "disp:led?").ToList())
                        {
                            enteredList.Value = "0x0";
                        }

                    }
                    else
                    {
                        // Any other bare command must match a set command. Here scpiData holds one
                        // token, so the join below adds nothing, and each matched entry's Value
                        // becomes an empty string. Without a loaded table or a match, it throws
                        // DeviceWriteException.
                        scpiData[0] = scpiData[0].TrimStart(':');

                        var foundList = simParams?.SimulationParameter.Where(x => x.SetSCPICommand.ToLowerInvariant() == scpiData[0].ToLowerInvariant());
                        if (foundList != null && foundList.Count() > 0)
                        {
                            StringBuilder rBuilder = new System.Text.StringBuilder();
                            string scpiCommandValue = string.Empty;
                            var length = scpiData.Count();
                            foreach (var enteredList in foundList.ToList())
                            {
                                for (int st = 1; st < length; st++)
                                {
                                    scpiCommandValue = scpiData[st];

                                    if (rBuilder.Length >= 1) { rBuilder.Append(" " + scpiCommandValue); }
                                    else
                                    {
                                        rBuilder.Append(scpiCommandValue);
                                    }
                                }
                                enteredList.Value = rBuilder.ToString();
                            }
                        }
                        else
                        {
                            throw new DeviceWriteException() { Message = "Write Operation failed" };
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Timer callback with the same effect as the abort command.
        /// </summary>
        private void transientTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            changeBusyState();
        }

        /// <summary>
        /// Sets only the first trig:stat? entry to IDLE and stops the timer; transientTimer must be
        /// non-null, which the abort path checks before calling.
        /// </summary>
        private void changeBusyState()
        {
            foreach (var val in simParams.SimulationParameter.Where(x => x.GetSCPICommand == "trig:stat?").ToList())
            {
                val.Value = "IDLE";
                break;
            }
            transientTimer.Stop();
        }
        /// <summary>
        /// GetConnectedDevices
        /// </summary>
        /// <returns></returns>
        public List<DeviceIdentificationInfo> GetConnectedDevices()
        {
            // The simulation reports no connected devices; the list is always empty.
            List<DeviceIdentificationInfo> deviceInfoCollection = new List<DeviceIdentificationInfo>();
            return deviceInfoCollection;
        }
        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="connectionSettings"></param>
        /// <returns></returns>
        public DeviceIdentificationInfo Connect(ConnectionSettings connectionSettings)
        {
            // Returns a new, empty DeviceIdentificationInfo; the settings are not stored and the
            // status is left unchanged.
            return new DeviceIdentificationInfo();
        }
        /// <summary>
        /// GetDeviceInfoOfConnectedDevice
        /// </summary>
        /// <returns></returns>
        public DeviceIdentificationInfo GetDeviceInfoOfConnectedDevice()
        {

            // Null until SetPowerModel has run.
            return deviceIdentificationInfo;
        }

        /// <summary>
        /// GetHardWareInterfaceName
        /// </summary>
        /// <returns></returns>
        public String GetHardWareInterfaceName()
        {
            return hardWareInterfaceName;
        }
        /// <summary>
        /// Enable Local and Remote Communication
        /// </summary>
        /// <param name="IsRemote"></param>
        /// <returns></returns>
        public bool EnableLocalRemote(bool IsRemote)
        {
            // Returns the requested mode flag unchanged; nothing else happens.
            return IsRemote;
        }

        /// <summary>
        /// SCPI Query
        /// </summary>
        /// <param name="dataToRead"></param>
        /// <returns></returns>
        public string QueryStringCommand(string dataToRead)
        {

            string command = string.Empty;

            string[] queryCommand = dataToRead.Split(' ');

            if (queryCommand.Count() > 0)
            {

                string argument = string.Empty;

                command = queryCommand[0];

                // The first space-separated word must appear as a substring of some get command,
                // compared in lower case, so "volt?" passes because of "sour:volt?". The word is
                // checked before QueryString strips digits, and without a loaded table this lookup
                // throws.
                if (simParams.SimulationParameter.FirstOrDefault(x => x.GetSCPICommand.ToLowerInvariant().Contains(command.ToLowerInvariant())) != null)
                {

                    // QueryString can still return its error text instead of throwing, for example
                    // when a forwarded write fails.
                    return this.QueryString(dataToRead);
                }
            }

            //Invalid SCPI - Command is not in the List
            throw new DeviceReadException() { Message = "Error:Undefined Header", ErrorCode = "Error:Undefined Header" };
        }

      
        /// <summary>
        /// SCPI Command
        /// </summary>
        /// <param name="data"></param>
        public void WriteStringCommand(string data, bool errorCheck = false)
        {

            string command = string.Empty;
            string[] writeCommand = data.Split(' ');

            if (writeCommand.Count() > 0)
            {
                command = writeCommand[0];
                // Same substring check, against set commands, before the full text goes to
                // WriteString, whose own exceptions propagate to the caller.
                if (simParams.SimulationParameter.FirstOrDefault(x => x.SetSCPICommand.ToLowerInvariant().Contains(command.ToLowerInvariant())) != null)
                {
                    this.WriteString(data);

                    return;
                }
            }
            //Invalid SCPI - Command is not in the List
            throw new DeviceWriteException() { Message = "Error:Undefined Header" };
        }

        public CommunicationProtocol GetCommunicationProtocol()
        {
            // The simulation reports no real protocol.
            return CommunicationProtocol.None;
        }

        /// <summary>
        /// Scans find nothing and return null.
        /// </summary>
        public SerialConnectionDeviceInfo ScanDeviceConnectedSerially(string comPort, int baudRate)
        {
            return null;
        }

        public GPIBConnectionDeviceInfo ScanDeviceConnectedThroughGPIB(string address, int boardID)
        {
            return null;
        }

        public ProductSimulationParameters GetSimParameters()
        {
            // Returns the live table, so changes a caller makes to it are seen by later queries
            // and writes.
            return simParams;
        }
        /// <summary>
        /// Does nothing; the table is only replaced by SetPowerModel or LoadSimulationData.
        /// </summary>
        public void UpdateDeviceParams(DeviceIdentificationInfo modelInfo)
        {
        }
        /// <summary>
        /// Must run before queries and writes use the table. If loading throws, nothing here
        /// catches it, and the earlier table and model info stay in place.
        /// </summary>
        public void SetPowerModel(DeviceIdentificationInfo modelInfo)
        {

            string model = modelInfo.ModelID;

            // Tables live under Simulation/<range>/<model>.xml relative to the working directory;
            // "/" is removed from the model so it is a valid file name.
            productParams = Product.LoadFromFile(System.IO.Path.Combine("Simulation", modelInfo.ProductRangeID, model.Replace("/", string.Empty) + ".xml"));

            simParams = new ProductSimulationParameters();

            // The table is the one held by the loaded product, which is what lets
            // SaveSimulationData clear values through simParams and then save productParams.
            simParams = productParams.SimulationParameters;

            // Kept for GetDeviceInfoOfConnectedDevice and for the save path in SaveSimulationData.
            deviceIdentificationInfo = modelInfo;
        }


        /// <summary>
        /// Converts the table's derating percent to a fraction: "80" gives 0.8. Text that does not
        /// parse gives 0, because TryParse leaves 0 on failure. Needs a loaded table.
        /// </summary>
        private double GetMultiplicationFactor(string model)
        {
            double retValue = 0.0;
            
            double.TryParse(simParams.MaxCurrrentDeratingPercent, out retValue);

            retValue = retValue * 0.01;

            return retValue;
        }
        /// <summary>
        /// Get communication resources
        /// </summary>
        /// <returns></returns>
        public List<string> GetSerialResources()
        {
            // Fixed serial port names offered while simulating.
            return new List<String>() { "COM1", "COM2" };
        }
        public List<string> GetGPIBResources()
        {
            // Fixed GPIB resource names offered while simulating.
            return new List<String>() { "GPIB1", "GPIB2" };
        }

        /// <summary>
        /// Reloads the table, using a fixed AST model file when no model has been set. Any load
        /// error is swallowed, and the previous table is kept.
        /// </summary>
        private void LoadSimulationData()
        {
            try
            {
                if (deviceIdentificationInfo == null)
                {
                    productParams = Product.LoadFromFile(System.IO.Path.Combine("Simulation", "AST", "AST4501A3B" + ".xml"));

                    simParams = new ProductSimulationParameters();

                    simParams = productParams.SimulationParameters;
                }
                else
                { 
                    productParams = Product.LoadFromFile(System.IO.Path.Combine("Simulation", deviceIdentificationInfo.ProductRangeID, deviceIdentificationInfo.ModelID.Replace("/", string.Empty) + ".xml"));

                    simParams = new ProductSimulationParameters();

                    simParams = productParams.SimulationParameters;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Called from the finalizer: empties every Value, then writes the product to the file
        /// chosen by deviceIdentificationInfo, so in-memory state is not kept between runs. Errors,
        /// including a missing model info, are swallowed, so nothing escapes the finalizer.
        /// </summary>
        private void SaveSimulationData()
        {
            try
            {
                if (simParams != null)
                {
                    foreach (var param in simParams.SimulationParameter.ToList())
                    {
                        param.Value = "";
                    }
                    productParams.SaveToFile(System.IO.Path.Combine("Simulation", deviceIdentificationInfo.ProductRangeID, deviceIdentificationInfo.ModelID.Replace("/", string.Empty) + ".xml"));
                }
            }
            catch (Exception ex){}

        }
        /// <summary>
        /// The timeout is ignored; GetConnectionTimeout always returns 100.
        /// </summary>
        public void SetConnectionTimeout(int timeout)
        {

        }

        public int GetConnectionTimeout()
        {
            return 100;
        }
    }
}
