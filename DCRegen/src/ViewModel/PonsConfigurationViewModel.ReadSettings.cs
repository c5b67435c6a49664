/*
 * Reads a device's output programming settings and copies them into the selected device's model.
 * ReadSettings starts the background read only when no read is already running, sending a loading
 * message before it starts; the handler named as the completion handler clears it and enables demo
 * loading again. ReadExternalProgramSettings reads, in a fixed order, the voltage programming
 * mode, the current programming mode and the overvoltage-protection mode, and reads the matching
 * sources and full-scale values only for modes reported as external. Each value read is passed to
 * UpdateValue or assigned to the model, so later reads see the model as the earlier steps left it.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using System;
using System.ComponentModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Diagrams.Core;
using static System.Net.Mime.MediaTypeNames;
using DeviceCommunication;

namespace DCRegen.ViewModel
{
    partial class PonsConfigurationViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        #region Backgroundwork
        /// <summary>
        /// Runs after the background read ends and always clears the loading state, even when the
        /// read threw.
        /// </summary>
        private void ReadResettingsworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
        }

        private void ReadResettingsworker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadPonsOutputSettings();
        }
        public void ReadSettings()
        {
            // A call made while a read is running is dropped: it is not queued and sends no
            // loading message.
            if (!readResettingsworker.IsBusy)
            {
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                readResettingsworker.RunWorkerAsync();
            }
        }
        #endregion

        public void ReadExternalProgramSettings()
        {
            string VoltAdressmodeexternal = ReadValue.ReadString(SelectedDevice, CommandNames.PonsVoltProgMode);
            UpdateValue(VoltAdressmodeexternal, CommandNames.PonsVoltProgMode);

            // The match ignores case, so a reply of "EXT" or "ext" both select the external
            // branch.
            if (VoltAdressmodeexternal.ToString().ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
            {
                string VoltAdressexternal = ReadValue.ReadString(SelectedDevice, CommandNames.PonsVoltProgSource);
                UpdateValue(VoltAdressexternal, CommandNames.PonsVoltProgSource);

                // The source is taken from the model that UpdateValue has just set, so the source
                // must be stored before this check. A current source reads the full scale with the
                // PonsVoltageProgFSCR command, and any other source reads it with
                // PonsVoltageProgFSC.
                if (SelectedDevice.Module.Pons.ExtRef.VoltExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                {
                    // IsJustRead is true only while the value read from the device is being
                    // assigned.
                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = true;
                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProgFSCR);
                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = false;
                }
                else
                {
                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = true;
                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProgFSC);
                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = false;
                }
            }

            //CurrentProg
            string CurrAdressmodeexternal = ReadValue.ReadString(SelectedDevice, CommandNames.PonsCurrentProgMode);

            // When the current mode is external, every current source is made applicable before
            // UpdateValue stores the mode.
            if (CurrAdressmodeexternal.ToString().ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
            {
                foreach (var item in this.SelectedDevice.Module.Pons.ExtRef.CurrExtRefSources)
                    item.IsApplicable = true;
            }

            UpdateValue(CurrAdressmodeexternal, CommandNames.PonsCurrentProgMode);

            if (CurrAdressmodeexternal.ToString().ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
            {
                // In ELOAD or REMOTE_CURRENT, only the current source is made not applicable. For
                // example, with sources Curr and Volt, only Volt stays selectable.
                if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD || SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.REMOTE_CURRENT)
                {
                    this.SelectedDevice.Module.Pons.ExtRef.CurrExtRefSources.ForEach(x => x.IsApplicable = x.ModeEnum == ExtRefSourceEnum.Curr ? false : true); //Voltage only selectable in CurrentProgramming if Operatingmode ist ELOAD
                }
                else
                {
                    this.SelectedDevice.Module.ExtRef.CurrExtRefSources.ForEach(x => x.IsApplicable = true); //All selectable in Voltageprogramming that is why the selection is at Modul level.
                }
                string AddressExtCurr = ReadValue.ReadString(SelectedDevice, CommandNames.PonsCurrentProgSource);
                UpdateValue(AddressExtCurr, CommandNames.PonsCurrentProgSource);

                // Same choice of full-scale command as for voltage: PonsCurrentProgFSCR for a
                // current source, otherwise PonsCurrentProgFSC.
                if (SelectedDevice.Module.Pons.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                {
                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = true;
                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProgFSCR);
                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = false;
                }
                else
                {
                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = true;
                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProgFSC);
                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = false;
                }
            }

            //VoltProt
            string VPadressmodeexternal = ReadValue.ReadString(SelectedDevice, CommandNames.PonsVoltProtProgMode);
            // The protection mode is read and stored every time; its full-scale value is read only
            // when the mode is external.
            UpdateValue(VPadressmodeexternal, CommandNames.PonsVoltProtProgMode);

            if (VPadressmodeexternal.ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
            {
                SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.IsJustRead = true;
                SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltProtProgFSC);
                SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.IsJustRead = false;
            }
        }
    }
}
