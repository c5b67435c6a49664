/*
 * Holds the external-reference settings for three channels (voltage, current and over-voltage
 * protection), each with a mode choice, a source choice and a full-scale range. For each channel,
 * both the mode setter and the source setter write that channel's full-scale range: the source
 * sets its unit, and the mode and source together decide whether it is enabled. The range's state
 * follows whichever setter ran last. The two rules differ when no source is chosen: the mode
 * setter then disables the range, but assigning a null source leaves the range untouched. The
 * constructor builds the option lists and then the ranges.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace DCRegen.Models
{
    public class ExtReferenceProg : ObservableObject
    {
        private ExtRefMode _voltExtRefMode;
        private ExtRefMode _currExtRefMode;
        private ExtRefMode _oVPExtRefMode;
        private ExtRefSource voltExtRefSource;
        private ExtRefSource currExtRefSource;
        private ExtRefSource ovpExtRefSource;

        /// <summary>
        /// These are the full-scale ranges that the setters below adjust; each starts at 5 to 10 V.
        /// </summary>
        public DeviceSettingRangeModel ExtVoltFsc { get; set; }
        public DeviceSettingRangeModel ExtCurrFsc { get; set; }
        public DeviceSettingRangeModel ExtOvpFsc { get; set; }

        public ExtReferenceProg()
        {
            // These setter calls run before the ranges are created at the end of the constructor,
            // so their null checks skip the range updates and each range keeps its initial state.
            VoltExtRefSource = new ExtRefSource();
            CurrExtRefSource = new ExtRefSource();
            OvpExtRefSource = new ExtRefSource();

            VoltExtRefModes = new List<ExtRefMode>
            {
                new ExtRefMode(){Name = "Internal", ModeEnum = ExtRefModeEnum.Int},
                new ExtRefMode(){Name = "External", ModeEnum = ExtRefModeEnum.Ext}
            };

            CurrExtRefModes = new List<ExtRefMode>
            {
                new ExtRefMode(){Name = "Internal", ModeEnum = ExtRefModeEnum.Int},
                new ExtRefMode(){Name = "External", ModeEnum = ExtRefModeEnum.Ext}
            };

            OVPExtRefModes = new List<ExtRefMode>
            {
                new ExtRefMode(){Name = "Internal", ModeEnum = ExtRefModeEnum.Int},
                new ExtRefMode(){Name = "External", ModeEnum = ExtRefModeEnum.Ext}
            };

            // The voltage and current channels offer both sources, while the OVP channel offers
            // voltage only; only the current channel's entries set IsApplicable.
            VoltExtRefSources = new ObservableCollection<ExtRefSource>();
            VoltExtRefSources.Add(new ExtRefSource { Name = "Voltage", ModeEnum = ExtRefSourceEnum.Volt });
            VoltExtRefSources.Add(new ExtRefSource { Name = "Current", ModeEnum = ExtRefSourceEnum.Curr });

            CurrExtRefSources = new ObservableCollection<ExtRefSource>();
            CurrExtRefSources.Add(new ExtRefSource { Name = "Voltage", ModeEnum = ExtRefSourceEnum.Volt, IsApplicable = true });
            CurrExtRefSources.Add(new ExtRefSource { Name = "Current", ModeEnum = ExtRefSourceEnum.Curr, IsApplicable = true });

            OvpExtRefSources = new ObservableCollection<ExtRefSource>();
            OvpExtRefSources.Add(new ExtRefSource { Name = "Voltage", ModeEnum = ExtRefSourceEnum.Volt });

            // Like the sources, these placeholder modes are assigned while the ranges are still
            // null, so they only fill the backing fields and raise notifications.
            VoltExtRefMode = new ExtRefMode();
            CurrExtRefMode = new ExtRefMode();
            OVPExtRefMode = new ExtRefMode();

            ExtVoltFsc = new DeviceSettingRangeModel { MinValue = 5, MaxValue = 10, Unit = "V" };
            ExtCurrFsc = new DeviceSettingRangeModel { MinValue = 5, MaxValue = 10, Unit = "V" };
            ExtOvpFsc = new DeviceSettingRangeModel { MinValue = 5, MaxValue = 10, Unit = "V" };
        }
        public List<ExtRefMode> VoltExtRefModes { get; set; }
        public List<ExtRefMode> CurrExtRefModes { get; set; }
        public List<ExtRefMode> OVPExtRefModes { get; set; }

        public ObservableCollection<ExtRefSource> VoltExtRefSources { get; set; }
        public ObservableCollection<ExtRefSource> CurrExtRefSources { get; set; }
        public ObservableCollection<ExtRefSource> OvpExtRefSources { get; set; }


        public ExtRefMode VoltExtRefMode
        {
            get => _voltExtRefMode;
            set
            {
                // Assigning a value that compares equal by != does nothing, not even a
                // notification; a null value is stored and notified but leaves ExtVoltFsc as it
                // was.
                if (_voltExtRefMode != value)
                {
                    _voltExtRefMode = value;
                    if (value != null)
                    {
                        if (ExtVoltFsc != null)
                        {
                            // The range is enabled only when a source is selected and the mode is
                            // not Int; for example, External with source Voltage enables it, and
                            // Internal disables it whatever the source.
                            ExtVoltFsc.IsEnabled = (VoltExtRefSource != null && value.ModeEnum != ExtRefModeEnum.Int) ? true : false;
                        }
                    }
                    OnPropertyChanged(nameof(VoltExtRefMode));
                }
            }
        }
        public ExtRefMode CurrExtRefMode
        {
            get => _currExtRefMode;
            set
            {
                if (value != _currExtRefMode)
                {
                    _currExtRefMode = value;
                    if (value != null)
                    {
                        if (ExtCurrFsc != null)
                        {
                            // This applies the same rule as the voltage channel, to ExtCurrFsc
                            // with CurrExtRefSource.
                            ExtCurrFsc.IsEnabled = (CurrExtRefSource != null && value.ModeEnum != ExtRefModeEnum.Int) ? true : false;
                        }
                    }
                    OnPropertyChanged(nameof(CurrExtRefMode));
                }
            }
        }
        public ExtRefMode OVPExtRefMode
        {
            get => _oVPExtRefMode;
            set
            {
                if (value != _oVPExtRefMode)
                {
                    _oVPExtRefMode = value;
                    if (value != null)
                    {
                        if (ExtOvpFsc != null)
                        {
                            // The same rule again, for ExtOvpFsc with OvpExtRefSource.
                            ExtOvpFsc.IsEnabled = (OvpExtRefSource != null && value.ModeEnum != ExtRefModeEnum.Int) ? true : false;
                        }
                    }
                    OnPropertyChanged(nameof(OVPExtRefMode));
                }
            }
        }


        public ExtRefSource VoltExtRefSource
        {
            get => voltExtRefSource;
            set
            {
                if (voltExtRefSource != value)
                {
                    voltExtRefSource = value;
                    if (value != null) {
                        if (ExtVoltFsc != null)
                        {
                            // A Current source shows the range in kΩ, and any other source shows
                            // it in V.
                            ExtVoltFsc.Unit = (value.ModeEnum == ExtRefSourceEnum.Curr) ? "kΩ" : "V";
                            // Here a null mode counts as enabled, so only a mode whose ModeEnum is
                            // Int disables the range; for example, a null mode with source Current
                            // gives an enabled range in kΩ.
                            ExtVoltFsc.IsEnabled = (VoltExtRefMode != null && VoltExtRefMode.ModeEnum == ExtRefModeEnum.Int) ? false : true;
                        }
                    } 
                    OnPropertyChanged(nameof(VoltExtRefSource));
                }
                
            }
        }
        public ExtRefSource CurrExtRefSource
        {
            get => currExtRefSource;
            set
            {
                if (currExtRefSource != value)
                {
                    currExtRefSource = value;
                    if (value != null) {
                        if (ExtCurrFsc != null)
                        {
                            // This mirrors the voltage-source rule for ExtCurrFsc: kΩ for a
                            // Current source, otherwise V, and disabled only under an Int mode.
                            ExtCurrFsc.Unit = (value.ModeEnum == ExtRefSourceEnum.Curr) ? "kΩ" : "V";
                            ExtCurrFsc.IsEnabled = (CurrExtRefMode != null && CurrExtRefMode.ModeEnum == ExtRefModeEnum.Int) ? false : true;
                        }
                    } 
                    OnPropertyChanged(nameof(CurrExtRefSource));
                }
                
            }
        }
        public ExtRefSource OvpExtRefSource
        {
            get => ovpExtRefSource;
            set
            {
                if (ovpExtRefSource != value)
                {
                    ovpExtRefSource = value;
                    if (value != null )
                    {
                        if (ExtOvpFsc != null)
                        {
                            // The unit here is fixed at V whatever the source's ModeEnum.
                            ExtOvpFsc.Unit = "V";
                            // The range is enabled unless OVPExtRefMode is set with ModeEnum Int.
                            ExtOvpFsc.IsEnabled = (OVPExtRefMode != null && OVPExtRefMode.ModeEnum == ExtRefModeEnum.Int) ? false : true;
                        }
                    } 
                    OnPropertyChanged(nameof(OvpExtRefSource));
                }
               
            }
        }
    }
}
