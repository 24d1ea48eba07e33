/*
 * Shows a snapshot of memory, device and media readings as a name/value list. The constructor
 * creates the Info collection and sets the page as its own DataContext, so XAML bindings can reach
 * Info. Each Loaded event clears the list and refills it from DeviceStatus and MediaCapabilities,
 * so the values reflect the last load. The order of the Add calls is the order shown.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;
using Microsoft.Phone.Info;

namespace DeviceInfo
{
    public partial class MainPage : PhoneApplicationPage
    {
        ObservableCollection<Status> _Info;
        /// <summary>
        /// The setter raises no change notification; the view updates through the collection's own
        /// events as items are added or cleared.
        /// </summary>
        public ObservableCollection<Status> Info
        {
            get { return _Info; }
            set { _Info = value; }
        }
        // Constructor
        public MainPage()
        {
            InitializeComponent();

            // Created before DataContext is set, so the first binding finds a non-null collection.
            Info = new ObservableCollection<Status>();

            DataContext = this;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, and without this each load would append a second
            // copy of every row.
            Info.Clear();

            Info.Add(new Status()
            {
                Name = "ApplicationCurrentMemoryUsage(Bytes)",
                Value = DeviceStatus.ApplicationCurrentMemoryUsage,
            });

            // Dividing by 1024d turns the long byte count into a double, so fractions survive,
            // e.g. 52428800 bytes / 1024 / 1024 = 50.0 MB.
            Info.Add(new Status()
            {
                Name = "ApplicationCurrentMemoryUsage(MB)",
                Value = DeviceStatus.ApplicationCurrentMemoryUsage / 1024d / 1024d,
            });

            Info.Add(new Status()
            {
                Name = "ApplicationMemoryUsageLimit(Bytes)",
                Value = DeviceStatus.ApplicationMemoryUsageLimit,
            });

            Info.Add(new Status()
            {
                Name = "ApplicationMemoryUsageLimit(MB)",
                Value = DeviceStatus.ApplicationMemoryUsageLimit / 1024d / 1024d,
            });

            Info.Add(new Status()
            {
                Name = "ApplicationPeakMemoryUsage(Bytes)",
                Value = DeviceStatus.ApplicationPeakMemoryUsage,
            });

            Info.Add(new Status()
            {
                Name = "ApplicationPeakMemoryUsage(MB)",
                Value = DeviceStatus.ApplicationPeakMemoryUsage / 1024d / 1024d,
            });

            // Value takes whatever type each property returns, whether string, long, bool or the
            // PowerSource enum, and leaves the binding to turn it into text.
            Info.Add(new Status()
            {
                Name = "DeviceFirmwareVersion",
                Value = DeviceStatus.DeviceFirmwareVersion,
            });

            Info.Add(new Status()
            {
                Name = "DeviceHardwareVersion",
                Value = DeviceStatus.DeviceHardwareVersion,
            });

            Info.Add(new Status()
            {
                Name = "DeviceManufacturer",
                Value = DeviceStatus.DeviceManufacturer,
            });

            Info.Add(new Status()
            {
                Name = "DeviceName",
                Value = DeviceStatus.DeviceName,
            });

            Info.Add(new Status()
            {
                Name = "DeviceTotalMemory",
                Value = DeviceStatus.DeviceTotalMemory,
            });

            Info.Add(new Status()
            {
                Name = "IsKeyboardDeployed",
                Value = DeviceStatus.IsKeyboardDeployed,
            });

            Info.Add(new Status()
            {
                Name = "IsKeyboardPresent",
                Value = DeviceStatus.IsKeyboardPresent,
            });

            Info.Add(new Status()
            {
                Name = "PowerSource",
                Value = DeviceStatus.PowerSource,
            });

            Info.Add(new Status()
            {
                Name = "IsMultiResolutionVideoSupported",
                Value = MediaCapabilities.IsMultiResolutionVideoSupported,
            });
        }
    }
}
