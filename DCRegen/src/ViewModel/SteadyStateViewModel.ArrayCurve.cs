/*
 * Manages the PV array source of the selected device. It lists the .arr files stored per device
 * serial number, keeps the chosen array name in a read-only text file, and loads the chosen file's
 * header and rows into the model's configuration table. Separate methods either read a curve's
 * reference parameters from the device or enter a zero set, then build a 1024-point I-V curve
 * corrected for irradiance and temperature. CalculateCurve joins the module curves (ArrayDataVar)
 * in series into string curves (eachStringData), and the strings in parallel into one array curve
 * (finalIVCurveData). It then copies that curve into the graph collection and updates the
 * displayed Voc, Isc, Vmp, Imp and Pmp. The arrayPath field is overwritten by each file method,
 * and bound collections are changed through the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using DCRegen.Models;
using DCRegen.Utility;

using DeviceCommunication.Logging;

using Telerik.Windows.Controls;

using static DeviceCommunication.Logging.Logger;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolves the selected array name against AvailableArrayList, saves it, sends the
        /// curve-load command with 0 if a curve is loaded, and loads the array file. Nothing
        /// happens while IsJustRead is set or the output is on, and IsJustRead is cleared at the
        /// end on every path.
        /// </summary>
        public void OnArraySelectionChanged()
        {
            // IsJustRead is set before each assignment to Name below, so if an assignment leads
            // back into this method, that call skips the selection logic and only clears the flag.
            if (!SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead)
            {
                try
                {
                    if (SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name != null && !SelectedDevice.Module.OutputState.Value)
                    {
                        string name = SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name;
                        SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;

                        // Replaces the name with the first available array whose name contains it,
                        // ignoring case; for example "east" matches "RoofEast2". With no match,
                        // Name becomes null and the fallback below applies.
                        SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => x.ToLowerInvariant().Contains(name.ToLowerInvariant()));
                        SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName = SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name;

                        // The resolved name is saved before the device is told anything, even when
                        // it is null.
                        SaveSelectedArrayName(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name);
                        // When a curve is already loaded, the device is sent the curve-load
                        // command with argument 0 before the new array file is read.
                        if (SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (0).ToString());
                        }
                        if (!string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name))
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                            SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;
                            // The file is parsed on the UI thread because parsing clears and fills
                            // the bound configuration table.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                GetDataFromFileCommand(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name);
                            });
                        }
                        else
                        {
                            if (SelectedDevice.Module.OutputState.Value)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                                SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = false;
                            }
                            else
                            {
                                // Falls back to the first available array. With an empty list the
                                // name stays null, the two flags are still set, and no file is
                                // loaded on this call.
                                SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault();
                                SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                                SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                }
            }

            // Reached on every path, including after a caught exception, so the guard flag never
            // stays set.
            SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = false;
        }

        /// <summary>
        /// Returns the last line of SelectedArrayName.txt in ArrayDirectory/SerialNo. It returns an
        /// empty string when the file is missing, is empty or cannot be read. An empty serial
        /// number is set to "01" on the device info, and the folder is created if missing.
        /// </summary>
        public string getSelectedArrayName()
        {
            string SelectedName = "";
            try
            {
                if (string.IsNullOrEmpty(SelectedDevice.DeviceInfo.SerialNo))
                {
                    SelectedDevice.DeviceInfo.SerialNo = "01";
                }
                // arrayPath is a shared field that every file method in this class overwrites.
                arrayPath = Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo);
                if (!Directory.Exists(arrayPath))
                {
                    Directory.CreateDirectory(arrayPath);
                }
                string path = Path.Combine(arrayPath, "SelectedArrayName.txt");
                if (File.Exists(path))
                {
                    // Each line overwrites the previous one, so only the final line counts.
                    foreach (string line in File.ReadLines(path))
                    {
                        SelectedName = line.ToString();
                    }
                    return SelectedName;
                }
            }
            catch (Exception ex)
            {
                Log(LogSeverity.Error, ex.Message);
            }
            return SelectedName;
        }
        /// <summary>
        /// Writes ArrayName as the whole content of SelectedArrayName.txt and leaves the file
        /// read-only. Errors are logged, not thrown.
        /// </summary>
        public void SaveSelectedArrayName(string ArrayName)
        {
            try
            {
                if (string.IsNullOrEmpty(SelectedDevice.DeviceInfo.SerialNo))
                {
                    SelectedDevice.DeviceInfo.SerialNo = "01";
                }
                arrayPath = Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo);
                if (!Directory.Exists(arrayPath))
                {
                    Directory.CreateDirectory(arrayPath);
                }
                string path = Path.Combine(arrayPath, "SelectedArrayName.txt");
                FileInfo info = new FileInfo(path);
                // A file left read-only by an earlier save must be made writable first, or
                // File.Create fails with an access error.
                if (File.Exists(path))
                {
                    info.IsReadOnly = false;
                    info.Refresh();
                }
                // Creating and closing the file empties it before the new text is written.
                FileStream fs = File.Create(path);
                fs.Dispose();

                File.WriteAllText(path, ArrayName);
                // Refresh reloads the attributes that FileInfo caches.
                info.IsReadOnly = true;
                info.Refresh();
            }
            catch (Exception ex)
            {
                Log(LogSeverity.Error, ex.Message);
            }

        }
        /// <summary>
        /// Replaces the contents of AvailableArrayList with the names of all .arr files under
        /// ArrayDirectory/SerialNo, subfolders included. Errors are logged at information level.
        /// </summary>
        private void getArrayDirectoryData()
        {
            string[] subdirs;
            try
            {
                if (string.IsNullOrEmpty(SelectedDevice.DeviceInfo.SerialNo))
                {
                    SelectedDevice.DeviceInfo.SerialNo = "01";
                }
                if (!Directory.Exists(Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo)))
                {
                    Directory.CreateDirectory(Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo));
                }
                // Only the file names are kept, so a file in a subfolder is listed without its
                // folder.
                subdirs = Directory.GetFiles(Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo), "*.arr", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Clear();
                    if (subdirs.Length > 0)
                    {
                        for (int i = 0; i < subdirs.Length; i++)
                        {
                            // The name is cut at the first dot, so "north.v2.arr" is listed as
                            // "north".
                            string[] files = subdirs[i].Split('.');
                            string filename = files[0];
                            // This Invoke is called from inside the outer one on the UI thread, so
                            // it runs at once.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Add(filename);
                            });
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log(LogSeverity.Information, ex.Message);
            }
        }
        /// <summary>
        /// Loads FileName.arr from the device folder. Lines with one or two fields set NumPerString
        /// and ModPerString; longer lines each add a row to PvSimSourceArrayConfigurationTable.
        /// SourceCurveSelected is set even when the name is empty or the file is missing. Numbers
        /// are parsed with Convert under the current culture, and a bad field throws out of this
        /// method.
        /// </summary>
        private void GetDataFromFileCommand(string FileName)
        {
            SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = true;
            if (!string.IsNullOrEmpty(FileName))
            {
                // Unlike the other file methods, this one does not give an empty serial number the
                // value "01".
                arrayPath = Path.Combine(Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo), FileName + ".arr");
                if (File.Exists(arrayPath))
                {
                    String[] ArraysStringArray = File.ReadAllLines(arrayPath);
                    string[] ArrayCurveData = new string[] { };
                    // The table is cleared only when the file exists, so a missing file keeps the
                    // previous rows.
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceArrayConfigurationTable.Clear();
                    foreach (var arrayLine in ArraysStringArray)
                    {
                        // Fields are separated by single spaces. Extra fields from a curve name
                        // containing spaces are joined back into the name.
                        ArrayCurveData = arrayLine.Split(" ");
                        // Example: "1 2 Mod A X true 0.5 800 25" splits into 9 fields. The name is
                        // the 3 fields from index 2, "Mod A X", and the last 4 fields are kept,
                        // which gives 7 fields.
                        if (ArrayCurveData.Length > 7)
                        {
                            var curveName = string.Join(" ", ArrayCurveData, 2, ArrayCurveData.Length - 6);
                            ArrayCurveData = ArrayCurveData.Take(2).Concat(new[] { curveName }).Concat(ArrayCurveData.Skip(ArrayCurveData.Length - 4)).ToArray();
                        }
                        // A header line. A single-field line, including an empty line, fails on
                        // conversion or on index 1. IsJustRead is held while each value is set, as
                        // with SourceArrayType above.
                        if (ArrayCurveData.Length <= 2)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value = Convert.ToDouble(ArrayCurveData[0]);
                            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = false;
                            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value = Convert.ToDouble(ArrayCurveData[1]);
                            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = false;

                        }
                        else
                        {
                            // A row needs 7 fields after the join; 3 to 6 fields throw an index
                            // error. Field order is string, module, curve name, bypass diode
                            // (true/false), forward resistance, irradiance, temperature.
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceArrayConfigurationTable.Add(new PvsimSourceArrayConfigurationTable
                            {
                                StringValue = Convert.ToDouble(ArrayCurveData[0]),
                                Module = Convert.ToDouble(ArrayCurveData[1]),
                                BypassDiode = Convert.ToBoolean(ArrayCurveData[3]),
                                ForwardRes = Convert.ToDouble(ArrayCurveData[4]),
                                Irradiance = Convert.ToDouble(ArrayCurveData[5]),
                                Temperature = Convert.ToDouble(ArrayCurveData[6]),
                                SelectedCurve = ArrayCurveData[2]

                            });
                        }

                    }

                }
            }
        }
        /// <summary>
        /// When isrunning is false, appends the device's current reference parameters, tagged with
        /// Curve, to PvSimSourArrayIVParamsCollection. Entries are only appended, and lookups by
        /// curve name take the first match, so an earlier entry with the same name takes
        /// precedence.
        /// </summary>
        private void GetSelectedSNLCurevDataofArray(bool isrunning, string Curve)
        {
            try
            {
                if (!isrunning)
                {
                    // Each value is a separate device query; if any query fails, the error is
                    // logged and no entry is added.
                    double voc = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVoc);
                    double isc = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIsc);
                    double vmp = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmp);
                    double imp = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveImp);
                    double pmp = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimMeasPmp);
                    double bv = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβv);
                    double bp = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβp);
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Add(new IVParameters
                    {

                        Voc = voc,
                        Isc = isc,
                        Vmp = vmp,
                        Imp = imp,
                        βp = bp,
                        βv = bv,
                        SelectedCurve = Curve
                    });
                }
            }
            catch (Exception ex)
            {
                Log(LogSeverity.Information, "Error in GetSelectedSNLCurevDataofArray method");
                Log(LogSeverity.Information, ex.Message);
            }
        }

        /// <summary>
        /// Builds the 1024-point I-V curve of Curve in PvSimSourArrayCurveIVCollection from its
        /// stored reference parameters, scaled for irradiance and temperature. The parameters must
        /// be added first by one of the two methods around this one. An unknown curve name throws a
        /// NullReferenceException before the try block.
        /// </summary>
        private void GetCorrectedSelectedCurevDataofArray(double Irradiance, double Temperature, bool isrunning, string Curve)
        {
            double Ee = 0;
            double VocRef;
            double IscRef;
            double VmpRef;
            double ImpRef;
            double Bv;
            double Bp;
            double SS_Correction;
            double SS_Bp, nívt;
            double ModelParameterSloperm;
            double ModelParameterShuntcurrent;
            double Asum;

            // Weight of the logarithmic irradiance term in the voltage factor.
            double AreaCorrectionfactor = 0.30;


            // Irradiance is clamped to 0..1999. At 0, both the voltage factor and the current
            // factor are set to zero, so the curve is all zeros.
            if (Irradiance > 1999)
            {
                Irradiance = 1999;
            }
            else if (Irradiance < 0)
            {
                Irradiance = 0;
            }
            Ee = Irradiance;
            double Temp = Temperature;
            // The comparison ignores case, so "Curve1" finds an entry stored as "CURVE1".
            VocRef = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == Curve.ToLower()).FirstOrDefault().Voc;
            IscRef = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == Curve.ToLower()).FirstOrDefault().Isc;
            VmpRef = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == Curve.ToLower()).FirstOrDefault().Vmp;
            ImpRef = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == Curve.ToLower()).FirstOrDefault().Imp;

            Bv = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == Curve.ToLower()).FirstOrDefault().βv;
            Bp = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == Curve.ToLower()).FirstOrDefault().βp;
            if (Ee > 0)
            {
                // Voltage factor: (1 + (T - Tref)·βv/100)·(1 + 0.30·(ln Ee / ln Eref - 1)), using
                // the model's βv value. At Ee = Eref the irradiance term is 1; at T = Tref + 10
                // with βv = -0.3 the temperature term is 0.97.
                SS_Bp = (((Temp - ReferenceTemperature) * SelectedDevice.Module.PVSIMDeviceModel.βv.Value / 100) + 1) * (1 + AreaCorrectionfactor * ((Math.Log(Ee) / Math.Log(ReferenceIrradiance)) - 1));
                // Current factor: the power scaling (1 + (T - Tref)·βp/100)·Ee/Eref divided by the
                // voltage factor, so voltage times current scales by exactly that power term. At T
                // = Tref and Ee = Eref both factors are 1.
                SS_Correction = (((Temp - ReferenceTemperature) * SelectedDevice.Module.PVSIMDeviceModel.βp.Value / 100) + 1) * (Ee / ReferenceIrradiance) / SS_Bp;
            }
            else
            {
                SS_Bp = 0;
                SS_Correction = 0;
            }

            // The old curve is cleared before the try block, so a failure leaves it empty or
            // partly filled.
            PvSimSourArrayCurveIVCollection.Clear();
            try
            {
                // Shape constant m = (Vmp/Voc - 1) / ln(1 - Imp/Isc), which is positive when 0 <
                // Imp < Isc and Vmp < Voc. Double arithmetic does not throw here: Isc = 0 or Imp =
                // Isc produces NaN or infinities that end up in the curve.
                ModelParameterSloperm = (VmpRef / VocRef - 1) / Math.Log(1 - (ImpRef / IscRef));
                // Chosen so that at V = Vmp the term shunt·e^(V/(m·Voc)) equals 1 - Imp/Isc,
                // giving I = Imp + Isc·shunt, which is close to Imp. At V = 0 the formula gives
                // exactly Isc.
                ModelParameterShuntcurrent = (1 - (ImpRef / IscRef)) * Math.Exp(-1 * VmpRef / (ModelParameterSloperm * VocRef));
                nívt = 1023;
                // Steps 0 to 1023 give 1024 points, with voltage falling from Voc to 0 V. With Voc
                // = 40, Step 1 gives 40·1022/1023 ≈ 39.96 V.
                for (int Step = 0; Step <= nívt; Step++)
                {
                    Asum = VocRef * (nívt - Step) / nívt;
                    double oo = IscRef * (1 - (ModelParameterShuntcurrent * (Math.Exp(Asum / (ModelParameterSloperm * VocRef)) - 1)));
                    // The model is evaluated on the reference curve and both axes are scaled
                    // afterwards; at zero irradiance every point becomes (0, 0).
                    PvSimSourArrayCurveIVCollection.Add(new IVData
                    {
                        Voltage = Asum * SS_Bp,
                        Current = oo * SS_Correction
                    });
                }
            }
            catch (Exception ex)
            {
                Log(LogSeverity.Information, "GetCorrectedSelectedCurevDataofArray");
                Log(LogSeverity.Information, ex.Message);
            }
        }

        /// <summary>
        /// Enters an all-zero parameter set for Curve and fills PvSimSourArrayCurveIVCollection
        /// with 1024 zero points, the same length as a computed curve.
        /// </summary>
        private void GetDefectiveCurveCorrectedDataofArray(double Irradiance, double Temperature, string Curve)
        {
            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Add(new IVParameters()
            {
                Voc = 0,
                Isc = 0,
                Vmp = 0,
                Imp = 0,
                βp = 0,
                βv = 0,
                SelectedCurve = Curve
            });

            PvSimSourArrayCurveIVCollection.Clear();
            try
            {

                double num = 1023;
                for (int i = 0; i <= num; i++)
                {

                    PvSimSourArrayCurveIVCollection.Add(new IVData
                    {
                        Voltage = 0,
                        Current = 0
                    });
                }

            }
            catch (Exception ex)
            {
                Log(LogSeverity.Information, ex.Message);

            }
        }
        /// <summary>
        /// Modules of a string are in series, so at each current their CurrenttoVoltage values are
        /// added. Strings are in parallel, so at each voltage their VoltagetoCurrent values are
        /// added. eachStringData and finalIVCurveData are appended to and then read at index i and
        /// 0, so they must be empty on entry. Each string needs at least moduleCount entries in
        /// ArrayDataVar. Errors are logged and rethrown.
        /// </summary>
        public void CalculateCurve()
        {
            try
            {
                bool dflag = true;
                // dflag stays true only if every module has a bypass diode; an empty ArrayDataVar
                // leaves it true.
                ArrayDataVar.ToList().ForEach(x => dflag = x.Diode && dflag);
                for (int i = 0; i < stringCount; i++)
                {
                    eachStringData.Add(
                    new ArrayData
                    {
                        StringNumber = i + 1,
                        ModuleNumber = 0,
                        IVCurve = new PvCurveData { Idata = new ObservableCollection<double>(), Vdata = new ObservableCollection<double>(), IdataTrans = new ObservableCollection<double>(), VdataTrans = new ObservableCollection<double>() }
                    });

                    // String curves get 1024 points, and the loops below index up to VectorSize -
                    // 1, so module curves must not be longer than that. IdataTrans stays empty.
                    for (int added = 0; added < 1024; added++)
                    {
                        eachStringData[i].IVCurve.Vdata.Add(0);
                        eachStringData[i].IVCurve.Idata.Add(0);
                        eachStringData[i].IVCurve.VdataTrans.Add(0);
                    };

                    double Current = 0, Current_isc_max = 0, Voltage;
                    List<ArrayData> SelectedStringData = ArrayDataVar.Where(x => x.StringNumber == i + 1).ToList();
                    // All modules of the string are taken to have the first module's point count.
                    int VectorSize = SelectedStringData[0].IVCurve.Idata.Count();
                    for (int j = 0; j < moduleCount; j++)
                    {
                        // Current_isc_max becomes the highest current on any module curve of the
                        // string.
                        if (SelectedStringData[j].IVCurve.Idata.Max() > Current_isc_max)
                        {
                            Current_isc_max = SelectedStringData[j].IVCurve.Idata.Max();
                        }
                    }

                    // From here Voltage holds a current: the upper end of the current sweep. With
                    // diodes on every module, the sweep runs to Current_isc_max, where bypassed
                    // modules give slightly negative voltages.
                    Voltage = Current_isc_max;
                    // Otherwise, bisection looks in [0, Current_isc_max] for the current at which
                    // the summed string voltage is zero. Example with 10: it tries 5; a positive
                    // sum raises the lower bound and tries 7.5, a negative sum lowers the upper
                    // bound and tries 2.5. It stops when |sum| < 0.01 or after 51 halvings.
                    if (!dflag)
                    {
                        double v2 = 0;
                        double v3 = Current_isc_max;
                        Voltage = v3 / 2;
                        int v4 = 0;
                        while (true)
                        {
                            Current = 0;
                            for (int j = 0; j < moduleCount; j++)
                            {
                                Current += CurrenttoVoltage(Voltage, i + 1, j + 1);
                            }

                            if (Math.Abs(Current) < 0.01 || v4 > 50)
                            {
                                break;
                            }

                            if (Current > 0)
                            {
                                v2 = Voltage;
                                Voltage = (v3 + v2) / 2;
                            }
                            else
                            {
                                v3 = Voltage;
                                Voltage = (v3 + v2) / 2;
                            }

                            v4++;
                        }
                    }

                    // Current is swept from 0 in steps of limit/(VectorSize - 1), so the last
                    // point lands at the limit. For example, a limit of 10 with 1024 points gives
                    // steps of about 0.00978 A.
                    double Initialvalue = 0;
                    double Stepsize = Voltage / (VectorSize - 1);

                    for (int j = 0; j < VectorSize; j++)
                    {
                        Current = 0;
                        for (int k = 0; k < moduleCount; k++)
                        {
                            Current += CurrenttoVoltage(Initialvalue, i + 1, k + 1);
                        }

                        // Idata holds the swept current and Vdata the summed voltage, so Vdata
                        // falls from the string Voc as the index rises. VdataTrans holds the same
                        // voltages in reverse order.
                        eachStringData[i].IVCurve.Idata[j] = Initialvalue;
                        eachStringData[i].IVCurve.Vdata[j] = Current;
                        eachStringData[i].IVCurve.VdataTrans[(VectorSize - 1) - j] = Current;
                        Initialvalue += Stepsize;
                    }
                    // The last point is forced to 0 V (the first point in the reversed copy), so
                    // each string curve ends at short circuit even when the sum there is slightly
                    // off or negative.
                    eachStringData[i].IVCurve.Vdata[VectorSize - 1] = 0;
                    eachStringData[i].IVCurve.VdataTrans[0] = 0;
                }

                //  Final IV curve generation
                finalIVCurveData.Add(new ArrayData
                {
                    StringNumber = 0,
                    ModuleNumber = 0,
                    IVCurve = new PvCurveData { Idata = new ObservableCollection<double>(), Vdata = new ObservableCollection<double>(), IdataTrans = new ObservableCollection<double>(), VdataTrans = new ObservableCollection<double>() }
                });
                for (int added = 0; added < 1024; added++)
                {
                    finalIVCurveData[0].IVCurve.Idata.Add(0);
                    finalIVCurveData[0].IVCurve.Vdata.Add(0);
                };

                // With several strings, voltage is swept from the highest string Voc down to 0 and
                // string currents are added. A string whose Voc is below the swept voltage adds
                // its zero-current value, 0 A.
                if (stringCount > 1)
                {
                    double maxVoltage = 0;
                    List<ArrayData> VoltageData = eachStringData.ToList();
                    var YVectorSize = VoltageData[0].IVCurve.Vdata.Count();
                    for (int i = 0; i < stringCount; i++)
                    {
                        // Vdata.Max() is normally the string Voc, its voltage at zero current.
                        if (VoltageData[i].IVCurve.Vdata.Max() > maxVoltage)
                        {
                            maxVoltage = VoltageData[i].IVCurve.Vdata.Max();
                        }
                    }

                    double Initialvalue = maxVoltage;
                    double Stepsize = maxVoltage / (YVectorSize - 1);
                    double Current = 0;
                    for (int i = 0; i < YVectorSize; i++)
                    {
                        Current = 0;
                        for (int j = 0; j < stringCount; j++)
                        {
                            Current += VoltagetoCurrent(Initialvalue, j + 1, 0);
                        }
                        finalIVCurveData[0].IVCurve.Idata[i] = Current;
                        finalIVCurveData[0].IVCurve.Vdata[i] = Initialvalue;
                        // Repeated subtraction can leave the last voltage slightly below zero; it
                        // is stored as 0.
                        if (Initialvalue < 0)
                        {
                            finalIVCurveData[0].IVCurve.Vdata[i] = 0;
                        }
                        Initialvalue -= Stepsize;
                    }
                }
                else
                {
                    // A single string is used as is: the final curve shares the string's
                    // collections rather than copying them.
                    finalIVCurveData[0].IVCurve.Idata = eachStringData[0].IVCurve.Idata;
                    finalIVCurveData[0].IVCurve.Vdata = eachStringData[0].IVCurve.Vdata;
                }
                {
                    for (int Graphiter = 0; Graphiter < finalIVCurveData[0].IVCurve.Idata.Count(); Graphiter++)
                    {
                        //  Added Voltage, Current and Power 

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Invoke runs the delegate before returning, so the captured loop
                            // index still holds this point's value.
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[Graphiter].Voltage = finalIVCurveData[0].IVCurve.Vdata[Graphiter];
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[Graphiter].Current = finalIVCurveData[0].IVCurve.Idata[Graphiter];
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[Graphiter].Power = finalIVCurveData[0].IVCurve.Vdata[Graphiter] * finalIVCurveData[0].IVCurve.Idata[Graphiter] / ReferenceIrradiance;
                        });
                    }

                }
                var Pmp = 0.0;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    for (int Graphiter = 0; Graphiter < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; Graphiter++)
                    {
                        var XVal = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[Graphiter].Voltage;
                        var YVal = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[Graphiter].Current;
                        if (Pmp < (YVal * XVal))
                        {
                            Pmp = (YVal * XVal);
                            DisplayImp = Math.Round(YVal, 2);
                            DisplayVmp = Math.Round(XVal, 2);
                        }
                    }
                    // Pmp is divided by ReferenceIrradiance like the graph power. Voc is taken
                    // from the first point and Isc from the last, which relies on the curve
                    // running from open circuit to short circuit.
                    DisplayPmp = Math.Round(Pmp / ReferenceIrradiance, 2);
                    DisplayVoc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.FirstOrDefault().Voltage, 2);
                    DisplayIsc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.LastOrDefault().Current, 2);
                });
            }
            catch (Exception)
            {
                // The original exception is rethrown after logging, and entries already appended
                // to the lists stay there.
                Log(LogSeverity.Information, "Error in Array Calculation");
                throw;
            }
        }

        /// <summary>
        /// The voltage of one module of the array (ArrayDataVar entry of string stringNumber and
        /// module moduleNumber) at the given current, interpolated linearly on its corrected I-V
        /// curve, whose current rises from near 0 at Voc to Isc at 0 V. Below the first point the
        /// module gives Voc. Above Isc a module with a bypass diode is bypassed, its voltage
        /// falling by the excess current times the forward resistance; without a diode the last
        /// segment of the curve is extended, so the module is driven into reverse voltage.
        /// </summary>
        private double CurrenttoVoltage(double current, int stringNumber, int moduleNumber)
        {
            // First throws InvalidOperationException when no module has these numbers. The
            // extrapolation below needs at least two points.
            ArrayData module = ArrayDataVar.First(x => x.StringNumber == stringNumber && x.ModuleNumber == moduleNumber);
            var idata = module.IVCurve.Idata;
            var vdata = module.IVCurve.Vdata;
            int last = idata.Count - 1;

            if (current <= idata[0])
            {
                return vdata[0];
            }
            if (current >= idata[last])
            {
                if (module.Diode)
                {
                    // Example: last point 10 A at 0 V, ForwardRes 0.05, and a current of 10.2 A
                    // give 0 - 0.2·0.05 = -0.01 V.
                    return vdata[last] - (current - idata[last]) * module.ForwardRes;
                }
                // Example: a last segment from 9.9 A at 0.5 V to 10 A at 0 V has a slope of -5
                // V/A, so 10.2 A gives -1 V.
                return vdata[last] + (current - idata[last]) * (vdata[last] - vdata[last - 1]) / (idata[last] - idata[last - 1]);
            }
            for (int k = 0; k < last; k++)
            {
                if (current >= idata[k] && current <= idata[k + 1])
                {
                    // A flat segment would divide by zero, so its first voltage is returned.
                    if (idata[k + 1] == idata[k])
                    {
                        return vdata[k];
                    }
                    // Example: points (2 A, 30 V) and (4 A, 28 V) give 29 V at 3 A.
                    return vdata[k] + (current - idata[k]) * (vdata[k + 1] - vdata[k]) / (idata[k + 1] - idata[k]);
                }
            }
            // Reached only if no segment contains the current, for example when Idata is not
            // ascending or the current is NaN.
            return vdata[last];
        }

        /// <summary>
        /// The current of one string of the array at the given voltage, interpolated linearly on
        /// the string curve built by CalculateCurve (eachStringData; a string entry has module
        /// number 0). The string curve runs from its open-circuit voltage at zero current down to
        /// 0 V at the largest current. Above the open-circuit voltage the string gives no current,
        /// at or below 0 V its largest current.
        /// </summary>
        private double VoltagetoCurrent(double voltage, int stringNumber, int moduleNumber)
        {
            // CalculateCurve passes module number 0, the number its string entries carry. First
            // throws when no entry matches.
            ArrayData stringData = eachStringData.First(x => x.StringNumber == stringNumber && x.ModuleNumber == moduleNumber);
            var idata = stringData.IVCurve.Idata;
            var vdata = stringData.IVCurve.Vdata;
            int last = vdata.Count - 1;

            if (voltage >= vdata[0])
            {
                return idata[0];
            }
            if (voltage <= vdata[last])
            {
                return idata[last];
            }
            for (int k = 0; k < last; k++)
            {
                if (voltage <= vdata[k] && voltage >= vdata[k + 1])
                {
                    // Equal voltages would divide by zero, so the first current of the pair is
                    // returned.
                    if (vdata[k] == vdata[k + 1])
                    {
                        return idata[k];
                    }
                    // Example: (300 V, 1 A) and (290 V, 2 A) give 1.5 A at 295 V.
                    return idata[k] + (vdata[k] - voltage) * (idata[k + 1] - idata[k]) / (vdata[k] - vdata[k + 1]);
                }
            }
            // Reached only when no segment brackets the voltage, for example when Vdata is not
            // descending or the voltage is NaN.
            return idata[last];
        }
    }
}
