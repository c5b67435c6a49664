/*
 * Reads the battery simulator's profile catalogue and current selection from the selected device,
 * and polls device status while a tab is open. ReadBatterySimProfiles broadcasts a loading
 * message, fills the catalogue collection on the UI dispatcher from a comma-separated reply, then
 * reads the selected profile name and matches it against that catalogue. Only when a profile is
 * selected does it go on to read the mode settings. FaultStatusMode pairs a name with a fault flag
 * and raises change notifications for both.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DCRegen.Models;
using DCRegen.Utility;
using Telerik.Windows.Controls;
using Telerik.Windows.Core;
using Telerik.Windows.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System;
using System.Windows.Forms;
using Application = System.Windows.Application;
using System.Threading.Tasks;

namespace DCRegen.ViewModel;

public partial class SteadyStateViewModel : ViewModelBase
{
    #region Battery Sim Device Mode

    private void ReadBatterySimProfiles()
    {
        try
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
            { IsLoading = true, CanDemoDeviceLoad = false });
            System.Threading.Thread.Sleep(300);
            if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The reply is split on commas, and each entry is trimmed. Empty entries and
                    // the two "not found" replies, compared case-insensitively, are skipped. For
                    // example, "P1, P2," yields "P1" and "P2".
                    string[] profiles = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfilecatalogue).Split(',');
                    if (profiles.Length > 0)
                    {
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Clear();
                        foreach (string profileName in profiles)
                        {
                            if (!string.IsNullOrEmpty(profileName))
                                if (profileName.Trim().ToLower() != "NO Table Models Profile FOUND".ToLower() &&
                                    profileName.Trim().ToLower() != "NO Battery Model profile FOUND".ToLower())
                                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Add(profileName.Trim());
                        }
                    }

                });

                // This runs after the dispatcher call returns, so the catalogue it searches is
                // already refilled.
                string res = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileSelect);
                if (res.ToLowerInvariant() == "Table Model profile Not Selected".ToLowerInvariant() ||
                    res.ToLowerInvariant() == "Battery Model profile Not Selected".ToLowerInvariant())
                {
                    SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = false;
                }
                else
                {
                    // IsJustRead is true only while Name is assigned. Name becomes the first
                    // catalogue entry whose lowercase form contains the lowercase reply, so "bat"
                    // matches "Bat_Profile1". It is null if no entry matches.
                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = true;
                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name =
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue
                            .FirstOrDefault(x => x.ToLowerInvariant().Contains(res.ToLowerInvariant()));
                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = false;

                    SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                    // Mode settings are read only on this branch, when the device reported a
                    // selected profile.
                    BatterySimModeReadSettings();
                }
            }

            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
            { IsLoading = false, CanDemoDeviceLoad = true });
        }
        catch (Exception ex)
        {

            throw;
        }
        finally
        {
            // This runs on success and on exception alike. It clears the model's read flag and
            // ends the loading state.
            if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel != null)
                SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.IsJustRead = false;
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
            { IsLoading = false, CanDemoDeviceLoad = true });
        }
    }

    #endregion
    #region Fault Status

    public class FaultStatusMode : PropertyChangedBase
    {
        private string _name;
        private bool _hasFault;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool HasFault
        {
            get { return _hasFault; }
            set
            {
                _hasFault = value;
                OnPropertyChanged("HasFault");
            }
        }
    }
    #endregion

    /// <summary>
    /// The loop wakes every 500 ms until the token is cancelled. It calls UpdateStatus once the
    /// stopwatch reaches the device's interval, then restarts the stopwatch. While the stopwatch is
    /// null, the comparison is false and nothing runs. Cancelling the token during the delay ends
    /// the loop with an OperationCanceledException.
    /// </summary>
    public async Task UpdateStatusOnTabOpen(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            if (this.steadyStateStatusStopWatch?.Elapsed.TotalSeconds >= SelectedDevice.StatusUpdateTimeInterval)
            {
                UpdateStatus();
                steadyStateStatusStopWatch.Restart();
            }

            await Task.Delay(500, token);
        }
    }
}
