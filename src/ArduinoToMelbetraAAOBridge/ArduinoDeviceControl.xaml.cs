/*
 * Shows one Device in MainWindow's panel and drives its serial link. On Loaded it fills the name
 * and port labels and connects when the device asks for an automatic or forced connection. A click
 * on the icon toggles the link, and the check box raises OnSelect or OnDeSelect with the Device.
 * Every connect hands the device MainWindow's shared _arduinoEvents queue, so the inputs of all
 * devices end up in one queue. The icon is redrawn from IsConnected after each connect or
 * disconnect, so it shows whether the port is open, whatever was attempted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ArduinoToMelbetraAAOBridge.Settings;

namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// Interaction logic for ArduinoDeviceControl.xaml: one device in MainWindow's panel. The check
    /// box selects it, and the icon connects or disconnects it.
    /// </summary>
    public partial class ArduinoDeviceControl : UserControl
    {
        public Device myDevice;

        public delegate void DeviceSelected(Device _args);
        public event DeviceSelected OnSelect;
        public event DeviceSelected OnDeSelect;

        public ArduinoDeviceControl(Device myDevice)
        {
            InitializeComponent();
            this.myDevice = myDevice;
            this.Loaded += ArduinoDeviceControl_Loaded;
        }

        public bool isConnected
        {
            get { return myDevice.IsConnected; }
        }

        /// <summary>
        /// Loaded comes again each time MainWindow sorts its panel, so an edited name and port are
        /// shown then.
        /// </summary>
        private void ArduinoDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            lbName.Content = myDevice.DeviceName;
            lbPort.Content = myDevice.ComPort;
            // An open device is not connected again when Loaded repeats after a sort; only its
            // icon is refreshed.
            if (!isConnected && (myDevice.AutoConnect || myDevice.ForceConnect))
                Connect();
            else
                ShowIcon();
        }

        private void Connect()
        {
            try
            {
                myDevice.Connect(MainWindow.Instance._arduinoEvents);
            }
            catch (Exception ex)
            {
                // Connect can fail after the port was created, for instance when a set-up write
                // throws; closing it leaves IsConnected false, so the icon shows the device as
                // disconnected.
                myDevice.Disconnect();
                Definitions.Instance.logIt("Cannot connect " + myDevice.DeviceName + " on " + myDevice.ComPort + ": " + ex.Message);
            }
            ShowIcon();
        }

        public void Disconnect()
        {
            myDevice.Disconnect();
            ShowIcon();
        }

        public void Close()
        {
            myDevice.Disconnect();
        }

        private void ShowIcon()
        {
            imgConnected.Source = new BitmapImage(new Uri(isConnected ? Definitions.iconConnected : Definitions.iconDisConnected));
        }

        private void imgConnected_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isConnected)
                Disconnect();
            else
                Connect();
        }

        private void cbSelect_Checked(object sender, RoutedEventArgs e)
        {
            if (OnSelect != null)
                OnSelect(myDevice);
        }

        private void cbSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnDeSelect != null)
                OnDeSelect(myDevice);
        }
    }
}
