/*
 * Manages a PV simulator's stored curve list: selecting, saving, creating and deleting curves by
 * SCPI writes to SelectedDevice. After each write it reads the device back and matches the reply
 * against AvailableConfigCurveList to set the displayed selection. A curve selection starts a
 * background task that shows a loading state and fetches curve data, and
 * SelectedCurveType.IsJustRead makes a handler skip its device write while it is set. The SNL
 * curve is also built locally from Voc, Isc, Vmp and Imp as 1024 points, summarized into display
 * values and written to a .crv file, and the device's own voltage and current lists can replace
 * those points. Collections are changed through Application.Current.Dispatcher.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using System.Reflection;
using System.Threading;
using System.Text.RegularExpressions;
using DeviceCommunication.Logging;
using System.Security.Policy;
using System.Diagnostics;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using System.Windows.Markup;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Net.Http.Headers;
using CommunityToolkit.Mvvm.Input;
using DCRegen.Utility;
using System.Drawing.Printing;
using System.Windows.Controls.Primitives;
using System.ComponentModel.DataAnnotations;

namespace DCRegen.ViewModel
{
    public partial class PVSIMConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Sends the chosen curve name to the device, takes the device's readback as the real
        /// selection, then loads data according to PvSimSelectedCurveType. A demo device gets the
        /// bare name; a real device gets it trimmed and in quotes, so " Curve1" goes out as
        /// "Curve1" quoted. A call made while IsJustRead is true does no device work and only
        /// clears the flag at the end, so the flag suppresses a single call.
        /// </summary>
        private void SelectedCurveType_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead == false)
            {
                try
                {
                    if (this.SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name != null)
                    {
                        if (SelectedDevice.IsDemoDevice)
                        {
                            var curveset = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name);
                        }
                        else
                        {
                            var curveset = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " +"\"" + SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name.Trim()+"\"");
                        }
                        // The device's reply is taken as the real selection. The list entry equal
                        // to it, or else containing it, case-insensitively, becomes the name, and a
                        // reply with no match leaves the name null.
                        string readData = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimSLNCurveSelect);
                        // IsJustRead is raised before Name is reassigned from the readback, so if
                        // that assignment raises this handler again, the nested call skips the
                        // write and the readback.
                        SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                        // With list "Curve1", "Curve10" and reply "CURVE1 ", the trimmed equality
                        // test picks "Curve1"; a reply of "curve" has no equal entry, so the
                        // substring test takes the first entry containing it, "Curve1". The
                        // substring test trims neither side.
                        SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.Trim().ToLowerInvariant() == readData.Trim().ToLowerInvariant()) ?? SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.ToLowerInvariant().Contains(readData.ToLowerInvariant()));
                        // Keeps the selectedCurveType field in step with the matched name, null
                        // included.
                        selectedCurveType = SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name;
                        // The branch depends on a separate selection, PvSimSelectedCurveType, not
                        // on the curve just chosen. A Name of "snl" in any case loads SNL values;
                        // otherwise a ModeEnum reading "userdefined" in any case loads
                        // user-defined points; any other value loads nothing. A null Name throws
                        // here and the outer catch takes it.
                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                        {

                            // The work runs on a thread-pool task so the caller returns at once;
                            // the loading message goes out first, then a 300 ms pause precedes the
                            // device reads.
                            Task.Run(() =>
                            {
                                try
                                {
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                                    Thread.Sleep(300);
                                    // SNLSelected is set before the curve values are read, not
                                    // after.
                                    SNLSelected = true;
                                    ReadSLNCurvevlaue();
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(Logger.LogSeverity.Error, ex.Message);
                                }
                                finally
                                {
                                    // The task clears IsJustRead again when it ends, separately
                                    // from the reset at the end of the handler, which the calling
                                    // thread may already have done.
                                    SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                                }
                            });
                        }
                        else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum.ToString().ToLowerInvariant() == "Userdefined".ToLowerInvariant())
                        {
                            Task.Run(() =>
                            {
                                try
                                {

                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                                    Thread.Sleep(300);
                                    getUserdefinedCurveDataPoints();
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });

                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(Logger.LogSeverity.Error, ex.Message);
                                }
                                finally
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                                }
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the write, the readback or the matching ends the work here
                    // without reaching the caller; no background task is started, and the flag is
                    // still cleared below.
                    string msg = ex.Message;
                }
            }

            // Runs on every path, whether or not the device was written, so a later change is
            // processed unless something sets the flag again.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
        }

        /// <summary>
        /// Same write, readback and match as the property handler, but every non-null name is
        /// followed by a background SNL curve read, with no look at PvSimSelectedCurveType and
        /// without setting SNLSelected.
        /// </summary>
        public void OnCurveListSelectionChanged()
        {

            if (SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead == false)
            {
                try
                {

                    if (SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name != null)
                    {
                        if (SelectedDevice.IsDemoDevice)
                        {
                            var curveset = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name);
                        }
                        else
                        {
                            var curveset = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "\"" + SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name.Trim() + "\"");

                        }
                        string readData = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimSLNCurveSelect);
                        // IsJustRead goes up before Name is replaced from the readback, for the
                        // same reason as in the property handler.
                        SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                        SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.Trim().ToLowerInvariant() == readData.Trim().ToLowerInvariant()) ?? SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.ToLowerInvariant().Contains(readData.ToLowerInvariant()));
                        selectedCurveType = SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name;
                        // The read starts only after the device write and readback returned
                        // without throwing.
                        Task.Run(() =>
                        {
                            try
                            {
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });

                                Thread.Sleep(300);

                                ReadSLNCurvevlaue();

                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });

                            }
                            catch (Exception ex)
                            {
                                Logger.Log(Logger.LogSeverity.Error, ex.Message);
                            }
                            finally
                            {
                                // As in the property handler, the finally block sends the
                                // loading-off message, so an exception still clears the loading
                                // state.
                                SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // A failing write or readback is swallowed here, and the background read is
                    // then not started.
                    string msg = ex.Message;
                }
            }

            // Clears the flag on every path, including a call that was skipped because the flag
            // was set.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
        }

        /// <summary>
        /// Sends the curve save command with no argument and reads nothing back, so neither the
        /// list nor the selection is refreshed here.
        /// </summary>
        private void OnSaveCurveCommand()
        {
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
        }

        /// <summary>
        /// Asks for confirmation before deleting; the delete itself happens in the Closed callback.
        /// With no selected name nothing is shown.
        /// </summary>
        private void OnDeleteSelectedCurveCommand()
        {
            try
            {
                if (this.SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name != null)
                {
                    // The dialog is built and shown on the UI thread at Send priority, and Invoke
                    // blocks this call until that delegate returns.
                    Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        DialogParameters dialogParameters = new DialogParameters();
                        dialogParameters = new DialogParameters
                        {
                            Content = "Do you really want to delete selected curve",
                            OkButtonContent = "Yes",
                            CancelButtonContent = "No",
                            Closed = OnDeleteConfirmationWindowClosed,
                            Owner = Application.Current.MainWindow
                        };
                        RadWindow.Confirm(dialogParameters);
                    }, DispatcherPriority.Send);

                }
            }
            catch (Exception ex)
            {
                // Failures while opening the dialog are logged at Information severity only.
                Logger.Log(Logger.LogSeverity.Information, ex.Message);
            }
        }

        /// <summary>
        /// Runs when the confirmation window closes. Only an explicit Yes, a DialogResult of true,
        /// deletes; No or a null result does nothing. The name is read at close time, so it is
        /// whatever SelectedCurveType.Name holds then.
        /// </summary>
        private void OnDeleteConfirmationWindowClosed(object? sender, WindowClosedEventArgs e)
        {
            try
            {
                if (e.DialogResult == true)
                {

                    var deleteresult = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveDeleteCurve, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + '"' + SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name + '"');
                    // ReadSLNCurve runs only after the delete write returned without throwing.
                    this.ReadSLNCurve();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, ex.Message);
            }
        }


        private void OnCreateNewCurveCommand()
        {
            // The list holds at most 15 curves: with 15 entries the alert shows and nothing is
            // sent, while with 14 the new name can become the fifteenth.
            if (SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Count() >= 15)
            {
                RadWindow.Alert(new DialogParameters()
                {
                    Content = "Curve List exceed the limit, Please delete a curve to add further.",
                    Owner = Application.Current.MainWindow

                });
            }
            else if (!string.IsNullOrEmpty(this.SelectedDevice.Module.PVSIMDeviceModel.NewCurveText))
            {

                // Rejects names with spaces or punctuation: "My Curve" and "Curve_1" match the
                // pattern and raise the alert, while "Curve1" does not.
                Regex regexSpecialCharecter = new Regex("[^a-zA-Z0-9\\\\s]");
                var newCurveName = SelectedDevice.Module.PVSIMDeviceModel.NewCurveText.ToString();

                if (regexSpecialCharecter.IsMatch(newCurveName))
                {
                    RadWindow.Alert(new DialogParameters()
                    {
                        Content = "Special Charecters & Space are not allowed ",
                        Owner = Application.Current.MainWindow

                    });
                }


                else
                {
                    // A demo device receives the bare trimmed name and no save; a real device
                    // receives it quoted, followed by a save command.
                    if(SelectedDevice.IsDemoDevice)
                    {
                        var curveaddresult = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveAdd, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.NewCurveText.Trim());
                    }
                    else if (SelectedDevice.Module.PVSIMDeviceModel.NewCurveText.ToUpper() != "NONE")
                    {
                        // A name reading "NONE" in any case is never sent to a real device; "none"
                        // skips both writes, yet the catalog is still read and the list rebuilt
                        // below.
                        var curveaddresult = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveAdd, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + '"' + SelectedDevice.Module.PVSIMDeviceModel.NewCurveText.Trim() + '"');
                        var curvesaveresult = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                    }
                    // read curve catalog list
                    string readData = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSLNCurvecatalogue);
                    // For a demo device the list is edited locally instead of from the catalog
                    // reply.
                    if (SelectedDevice.isDemoDevice)
                    {
                        // The check is case-sensitive and comes after the add command was already
                        // written, so it only keeps the name out of the local list.
                        if(SelectedDevice.Module.PVSIMDeviceModel.NewCurveText.Contains("EN50530Curve"))
                        {
                            MessageBox.Show("Not allow to add EN50530Curve");
                        }
                        else
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Add(SelectedDevice.Module.PVSIMDeviceModel.NewCurveText.Trim());
                            // The new entry is then selected by a trimmed, case-insensitive name
                            // match.
                            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.Trim().ToLowerInvariant() == SelectedDevice.Module.PVSIMDeviceModel.NewCurveText.Trim().ToLowerInvariant());
                        }
                    }
                    else
                    {
                        // The catalog reply is split on commas; entries are stored untrimmed, and
                        // empty ones, such as the one after the trailing comma in "A,B,", are
                        // skipped.
                        var curvelist = readData.Split(',');
                        if (curvelist.Length > 0)
                        {
                            // The list is cleared and refilled through the dispatcher, one Invoke
                            // per entry, so each change happens on the UI thread.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Clear();
                            });

                            foreach (string item in curvelist)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Add(item);
                                    });
                                }
                            }
                        }
                        // Read the selected curve
                        string readData1 = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimSLNCurveSelect);
                        // The device's current selection is matched by equal name first, and by
                        // substring only when no entry equals it.
                        SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.Trim().ToLowerInvariant() == readData1.Trim().ToLowerInvariant()) ?? SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.Trim().ToLowerInvariant().Contains(readData1.Trim().ToLowerInvariant()));
                        // SNLSelected is set after a real device's list refresh; the demo path
                        // leaves it unchanged.
                        SNLSelected = true;
                    }
                    // The input text is cleared on every path past the name checks, including the
                    // EN50530Curve refusal and the skipped "NONE" name, unless a device call above
                    // throws.
                    SelectedDevice.Module.PVSIMDeviceModel.NewCurveText = string.Empty;
                }
            }
            else
            {
                // Reached when NewCurveText is null or empty; whitespace-only text goes on to the
                // pattern, which rejects it.
                RadWindow.Alert(new DialogParameters()
                {
                    Content = " Curve Name cannot be empty.",
                    Owner = Application.Current.MainWindow

                });
            }
        }

       

        /// <summary>
        /// Replaces the local SNL points with the device's own voltage and current lists, but only
        /// when they differ. Everything, both device reads included, runs inside one
        /// Dispatcher.Invoke, so the reads happen on the UI thread.
        /// </summary>
        private void getSLNCurveDataPoints()
        {


             Application.Current.Dispatcher.Invoke(() =>
            {
                // Both replies are comma-separated numbers parsed with the invariant culture, so
                // "12.5" reads as 12.5 under any system locale. CurrentValue needs at least as
                // many entries as VoltageValue, or indexing it throws out of the Invoke.
                VoltageValue = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveVoltageData).Split(',');

                CurrentValue = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveCurrentData).Split(',');

                var curvepointupdate = false;

                // A changed point count forces a rebuild; with equal counts each pair is compared
                // by exact double equality and any difference forces one. Stored points (10, 2)
                // and (20, 1) with replies "10,20" and "2,1" leave the collection untouched.
                if (VoltageValue.Length == SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection.Count)
                {
                    for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection.Count; i++)
                    {
                        var voltage = Convert.ToDouble(VoltageValue[i], System.Globalization.CultureInfo.InvariantCulture);
                        var current = Convert.ToDouble(CurrentValue[i], System.Globalization.CultureInfo.InvariantCulture);
                        var item = SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection[i];
                        if (voltage != item.Voltage || current != item.Current)
                        {
                            curvepointupdate = true;
                        }
                    }
                }
                else
                {
                    curvepointupdate = true;
                }

                if (curvepointupdate)
                {
                    // On a rebuild the collection is emptied and refilled from the device arrays,
                    // with power computed as voltage times current.
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection.Clear();
                    for (int i = 0; i < VoltageValue.Length; i++)
                    {

                        var voltage = Convert.ToDouble(VoltageValue[i], System.Globalization.CultureInfo.InvariantCulture);
                        var current = Convert.ToDouble(CurrentValue[i], System.Globalization.CultureInfo.InvariantCulture);
                        var power = voltage * current;

                        // PowerValue is overwritten for each point, so it ends holding the last
                        // point's power as text.
                        PowerValue = power.ToString();

                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection.Add(new PvSimSNLCurveGraphParams()
                        {
                            Voltage = voltage,
                            Current = current,
                            Power = power
                        });
                    }
                }

            });
        }

        /// <summary>
        /// Rebuilds the SNL points from the module's parameters, derives the display values from
        /// them and saves them to the curve's .crv file in SNLProfileDirectory. An exception at any
        /// step, file work included, is logged at Information severity and the remaining steps are
        /// skipped.
        /// </summary>
        private void createSNLCurvedata()
        {
            try
            {


                createSNLCurvedata(SelectedDevice);

                var pmax = 0.0;
                foreach (var item in SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection)
                {
                    // The strict comparison keeps the first point of maximum power, and Imp and
                    // Vmp are shown from that same point, rounded to two places.
                    if(pmax < item.Current*item.Voltage )
                    {
                        pmax =  item.Current * item.Voltage;
                        DisplayImp = Math.Round(item.Current,2);
                        DisplayVmp = Math.Round(item.Voltage, 2);
                    }
                }

                // The displayed Pmp is the peak voltage-current product divided by
                // ReferenceIrradiance, not the peak itself.
                DisplayPmp = Math.Round((double)(pmax/ ReferenceIrradiance),2);
                // Points run from high to low voltage, so the first point sits at Voc, and the
                // last, at 0 V, carries exactly Isc because exp(0) - 1 is zero in the current
                // formula.
                DisplayVoc = Math.Round((double)(SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection.FirstOrDefault().Voltage), 2);
                DisplayIsc = Math.Round((double)(SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection.LastOrDefault().Current), 2);

                if (!Directory.Exists(SNLProfileDirectory))
                {
                    Directory.CreateDirectory(SNLProfileDirectory);
                }

                // The file name is the selected curve name plus .crv, so "Curve1" gives
                // Curve1.crv, and a null name gives just ".crv".
                var curvepath = Path.Combine(SNLProfileDirectory, SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name + ".crv");

                if (!File.Exists(curvepath))
                {
                    WriteSNLDataToTextFileNew(curvepath, true);
                }
                else
                {
                    // An existing file is deleted first because the writer opens in append mode;
                    // without the delete, new points would follow the old ones.
                    File.Delete(curvepath);
                    WriteSNLDataToTextFileNew(curvepath, true);
                }

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, ex.Message);
            }
        }

        /// <summary>
        /// The curve points alone, for any device; SteadyStateViewModel uses them too.
        /// </summary>
        internal static void createSNLCurvedata(DeviceModel SelectedDevice)
        {
           // The collection is cleared, then filled one point at a time, each through its own
           // Invoke on the UI thread.
           Application.Current.Dispatcher.Invoke(() =>
            {
                SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection.Clear();
            });

            // A = (Vmp/Voc - 1) / ln(1 - Imp/Isc). Both parts are negative when Vmp < Voc and Imp
            // < Isc, so A is positive; Imp equal to Isc gives ln(0) = -infinity and A = 0, and Imp
            // above Isc gives NaN.
            var A = SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value / SelectedDevice.Module.PVSIMDeviceModel.Voc.Value - 1;
            A /= Math.Log(1 - (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value / SelectedDevice.Module.PVSIMDeviceModel.Isc.Value));

            // C_2 makes C_2 * exp(Vmp / (A*Voc)) equal 1 - Imp/Isc, which puts the current at Vmp
            // at Imp + Isc*C_2. Voc 40, Vmp 32, Isc 10 and Imp 9 give A ≈ 0.0869, A*Voc ≈ 3.474
            // and C_2 = 0.1 * 1e-4 = 1e-5; the curve then yields about 9.0001 A at 32 V and about
            // 0.0001 A at 40 V.
            var C_2 = (1 - SelectedDevice.Module.PVSIMDeviceModel.Imp.Value / SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
            C_2 *= Math.Exp(-1 * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value / (A * SelectedDevice.Module.PVSIMDeviceModel.Voc.Value));

            Trace.WriteLine((SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value - SelectedDevice.Module.PVSIMDeviceModel.Voc.Value) / SelectedDevice.Module.PVSIMDeviceModel.Voc.Value
                * (Math.Log(ReferenceIrradiance) / (Math.Log(SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.Value) - Math.Log(ReferenceIrradiance))));

            // Sets 1023 intervals, so the inclusive loop bound yields 1024 points, voltage
            // stepping down by Voc/1023 from Voc at i = 0 to 0 at i = 1023.
            var curvepoints = 1023.0;

            // F_V and F_I multiply every voltage and current; at 1.0 they leave the curve as
            // computed.
            var F_V = 1.0;

            var F_I = 1.0;

            for (int i = 0; i <= curvepoints; ++i)
            {
                var voltage = SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * (curvepoints - i) / curvepoints * F_V;
                // I = Isc * (1 - C_2 * (exp(V / (A*Voc)) - 1)), which equals Isc at 0 V and falls
                // steeply as V nears Voc.
                var current = SelectedDevice.Module.PVSIMDeviceModel.Isc.Value * (1 - C_2 * (Math.Exp(voltage / (A * SelectedDevice.Module.PVSIMDeviceModel.Voc.Value)) - 1)) * F_I;

                var power = voltage * current;

                Application.Current.Dispatcher.Invoke(() =>
                {

                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection.Add(new PvSimSNLCurveGraphParams()
                    {
                        Voltage = voltage,
                        Current = current,
                        Power = power
                    });
                });
            }
        }

        /// <summary>
        /// Writes each point as one line of voltage, three spaces, then current, such as "20
        /// 9.5", all inside a Dispatcher.Invoke. StringBuilder.Append formats the doubles in the
        /// current culture, so a comma-decimal locale writes "9,5". bAppend goes to the
        /// StreamWriter, so true adds to an existing file.
        /// </summary>
        public void WriteSNLDataToTextFileNew(string FileName,bool bAppend)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    StreamWriter objDAQSettingsStreamWriter = new StreamWriter(FileName, bAppend);

                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (var objStreamData in SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection)
                     {
                         stringBuilder.Append(objStreamData.Voltage);
                         stringBuilder.Append(" ");
                         stringBuilder.Append(" ");
                         stringBuilder.Append(" ");
                         stringBuilder.Append(objStreamData.Current);

                         objDAQSettingsStreamWriter.WriteLine(stringBuilder.ToString());
                         stringBuilder.Clear();
                     }

                     objDAQSettingsStreamWriter.Close();

                });

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, ex.Message);
            }
        }


       

        //Import Sam file

        private ImportSamWindow? ImportSamDialog { get; set; } = null;
        /// <summary>
        /// Opens the import window modally for the selected device. ImportSamDialog stays set from
        /// creation until the Closed handler clears it, so a call during that span opens nothing.
        /// </summary>
        private void OnImportSamCommand()
        {
            if (this.ImportSamDialog == null)
            {
                this.ImportSamDialog = new ImportSamWindow(this.SelectedDevice);

                // The Closed handler is attached before ShowDialog, which does not return until
                // the window closes.
                this.ImportSamDialog.Closed += this.ImportSamDialog_Closed;

                this.ImportSamDialog.ShowDialog();
            }
        }

        private void ImportSamDialog_Closed(object? sender, EventArgs e)
        {
            // Clearing the reference lets the next import command open a new window.
            this.ImportSamDialog = null;
        }
    }
}
