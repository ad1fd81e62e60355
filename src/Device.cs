/*
 * View model for one device, filled from a DEVICECONFIG plus a group name and tag, or left empty
 * by the parameterless constructor. Only IPAddress raises PropertyChanged, through
 * NotifyPropertyChanged and the overridden event. Every other property is a plain auto-property
 * that changes without notice. The class derives from ObservableCollection<Device>, so each
 * instance is also a collection of devices.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace IIoTEnablement
{
    public class Device : ObservableCollection<Device>
    {
        public Login LoginInfo { get; set; }
        public string Usermail { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Filled from deviceConfig.DeviceStatus by the constructor that takes a DEVICECONFIG.
        /// </summary>
        public int ConnectionStatus { get; set; }
        public int OperationStatus { get; set; }
        public string Image { get; set; }
        public string ImageOfMainWindow { get; set; }
        public int DeviceIndex { get; set; }
        /// <summary>
        /// Not set by the DEVICECONFIG constructor; the status number from the config goes to
        /// ConnectionStatus.
        /// </summary>
        public string DeviceStatus { get; set; }
        public string AccessToken { get; set; }

        // Additional information
        public string GroupName { get; set; }
        public string Tag { get; set; }

        // Device information
        public string Model { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string UUID { get; set; }

        //Network setting
        private string _IPAddress;
        /// <summary>
        /// Has a backing field so its setter can raise a notification, which an auto-property
        /// cannot do.
        /// </summary>
        public string IPAddress
        {
            get {
                return this._IPAddress;
            }
            // Notifies on every assignment, even when the new value equals the old one.
            set {
                this._IPAddress = value;
                this.NotifyPropertyChanged("IPAddress");
            }
        }
        public string IPV6Address { get; set; }
        public string MACAddress { get; set; }
        public string Netmask { get; set; }
        public string Gateway { get; set; }
        public string Subnet{ get; set; }
        public string DNS1 { get; set; }
        public string DNS2 { get; set; }

        /// <summary>
        /// Leaves every property at its default: null for strings and 0 for numbers.
        /// </summary>
        public Device()
        {

        }

        /// <summary>
        /// Copies a DEVICECONFIG into this view model. A DNS server that the list does not hold,
        /// or a null DNS list, leaves DNS1 or DNS2 null.
        /// </summary>
        public Device(DEVICECONFIG deviceConfig, string groupName, string tag)
        {
            // Device information
            Model = deviceConfig.DeviceInfo.ModelName;
            ModelNumber = deviceConfig.DeviceInfo.ModelNumber;
            FirmwareVersion = deviceConfig.DeviceInfo.FirmwareVersion;
            SerialNumber = deviceConfig.DeviceInfo.SerialNumber;
            UUID = deviceConfig.DeviceInfo.UUID;
            // Network setting
            IPAddress = deviceConfig.NetworkSetting.IPV4;
            IPV6Address = deviceConfig.NetworkSetting.IPV6;
            MACAddress = deviceConfig.NetworkSetting.MAC;
            Netmask = deviceConfig.NetworkSetting.Netmask;
            Gateway = deviceConfig.NetworkSetting.Gateway;
            Subnet = deviceConfig.NetworkSetting.Subnet;
            DNS1 = deviceConfig.NetworkSetting.DNS?.ElementAtOrDefault(0);
            DNS2 = deviceConfig.NetworkSetting.DNS?.ElementAtOrDefault(1);
            // Device status
            ConnectionStatus = deviceConfig.DeviceStatus;
            // Additional information
            GroupName = groupName;
            Tag = tag;
        }
        /// <summary>
        /// Overrides the collection's event, so listeners through INotifyPropertyChanged hear of
        /// IPAddress changes.
        /// </summary>
        protected override event PropertyChangedEventHandler PropertyChanged;  
        /// <summary>
        /// Only the IPAddress setter calls this. With no subscriber the event is null and nothing
        /// is raised.
        /// </summary>
        private void NotifyPropertyChanged(string info)  
        {  
            if (PropertyChanged != null)  
            {  
                PropertyChanged(this, new PropertyChangedEventArgs(info));  
            }  
        }  
    }
}
