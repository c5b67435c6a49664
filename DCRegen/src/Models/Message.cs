/*
 * Small payload classes that request tab, graph and view changes per device, plus a tab descriptor
 * that holds a view. Most identify their target by DeviceNo and sometimes TabName; those with no
 * members carry no data, so only their type tells a receiver what happened.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Controls;

namespace DCRegen.Models
{
    public class TabItemView : ObservableObject
    {
        private UserControl _view;
        /// <summary>
        /// Unlike DCRegenDevice.View, assigning this View raises no PropertyChanged, so a binding
        /// keeps showing the view it first read.
        /// </summary>
        public UserControl View
        {
            get => _view;
            set
            {
                _view = value;
            }
        }
        public string Name { get; set; }
        public string Header { get; set; }
        public int DeviceNo { get; set; }
        
    }

    public class MultiDeviceViewUpdateMessageItem: ObservableObject
    {
    }

    public class TabItemRemoveMessageItem : ObservableObject
    {
        public string TabName { get; set; }
        public int DeviceNo { get; set; }
    }
     public class GraphTabItemRemoveMessageItem : ObservableObject
    {
        public string TabName { get; set; }
        public int DeviceNo { get; set; }
    }
    public class RemoveGraphMessageItem : ObservableObject
    {
        public int DeviceNo { get; set; }
    }

    public class RemoveAllTabItemMessageItem : ObservableObject
    {
        public int DeviceNo { get; set; }
    }

    public class MultiDeviceMPPTStartMessageItem : ObservableObject
    {
    }

    public class MultiDeviceDynamicMPPTStartMessageItem : ObservableObject
    {
    }

    public class MultiDeviceMPPTStopMessageItem : ObservableObject
    {

    }

    public class MultiDeviceDynamicMPPTStopMessageItem : ObservableObject
    {

    }


    public class OperatingModeChangedMessageItem  : ObservableObject
    {
        /// <summary>
        /// This message carries the whole device model rather than a number, so the receiver gets
        /// the device object itself.
        /// </summary>
        public DeviceModel Device { get; set; }
    }


    public class MessageItemRemoveAllTabItem : ObservableObject
    {
        public string TabName { get; set; }
        public int DeviceNo { get; set; }
    }

    public class ThemeChangedMessageItem : ObservableObject
    {
        /// <summary>
        /// Theme is a public field rather than a property, so WPF data binding cannot read it.
        /// </summary>
        public String Theme;
        
    }
    public class PVSIMProfileTabItem : ObservableObject {
        public int DeviceNo { get; set; }
    }
    public class BatTestSeqTabItem : ObservableObject {
        public int DeviceNo { get; set; }
    }
}
