/*
 * Dialog that collects a new device's COM port, board model, channel, auto-connect flag and label,
 * builds a Device from them and passes it to OnDeviceAdded subscribers before closing. The model
 * combo box's display text is mapped to a DEVICE_TYPE value. If that text matches no known model,
 * the window stays open and no event is raised. The port list comes from the caller and is filled
 * once, in the constructor.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArduinoToMelbetraAAOBridge.Helpers
{
    /// <summary>
    /// Interaction logic for AddDevice.xaml
    /// </summary>
    public partial class AddDevice : Window
    {
        /// <summary>
        /// Clears any design-time items, then adds each port from comPorts one by one, so later
        /// changes to the caller's list do not appear here.
        /// </summary>
        public AddDevice(List<string> comPorts)
        {
            this.InitializeComponent();
            // Insert code required on object creation below this point.
            this.cbComPorts.Items.Clear();
            foreach (var item in comPorts)
            {
                this.cbComPorts.Items.Add(item);
            }
        }

        /// <summary>
        /// Raised once with the finished Device just before the window closes; with no subscriber,
        /// the device is built and dropped.
        /// </summary>
        public event DeviceAdded OnDeviceAdded;
        public delegate void DeviceAdded(Device _args);
        private void BClearLabel_Click(object sender, RoutedEventArgs e)
        {
            this.tbLabel.Text = "";
        }

        private void bCancelKeyMod_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void bKeyAdd_Click(object sender, RoutedEventArgs e)
        {
            // A selected port, a selected model and a non-empty label are all required; otherwise
            // the click does nothing and the window stays open.
            if (cbComPorts.SelectedItem != null && cbModel.SelectedItem != null && tbLabel.Text != null && tbLabel.Text.Length > 0)
            {
                var newConfig = new Device();

                // The model is matched by the selected item's display text, so these strings must
                // match the XAML items exactly; an item that matches none returns before any
                // event.
                if (((ComboBoxItem)cbModel.SelectedItem).Content.Equals("Mega2560"))
                    newConfig.devtype = DEVICE_TYPE.ARDUINO_MEGA;
                else if (((ComboBoxItem)cbModel.SelectedItem).Content.Equals("Nano R3"))
                    newConfig.devtype = DEVICE_TYPE.ARDUINO_NANO;
                else if (((ComboBoxItem)cbModel.SelectedItem).Content.Equals("Uno R3"))
                    newConfig.devtype = DEVICE_TYPE.ARDUINO_UNO;
                else if (((ComboBoxItem)cbModel.SelectedItem).Content.Equals("Micro"))
                    newConfig.devtype = DEVICE_TYPE.ARDUINO_PRO_MICRO;
                else if (((ComboBoxItem)cbModel.SelectedItem).Content.Equals("Every"))
                    newConfig.devtype = DEVICE_TYPE.ARDUINO_EVERY;
                else
                    return;

                newConfig.ComPort = this.cbComPorts.SelectedItem.ToString();
                // int.Parse throws on text that is not a whole number, so the channel box must
                // hold digits when the user saves.
                newConfig.Channel = int.Parse(this.tbChannel.Text);
                newConfig.AutoConnect = (bool)this.cbAutoConnect.IsChecked;
                newConfig.DeviceName = tbLabel.Text;

                if (this.OnDeviceAdded != null)
                {
                    this.OnDeviceAdded(newConfig);
                }

                this.Close();
            }
        }

        /// <summary>
        /// Wheel up adds one; wheel down subtracts one only while the value is above 1, so 3
        /// becomes 2 and 1 stays 1. A typed value below 1 is not raised.
        /// </summary>
        private void tbChannel_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            int myValue = int.Parse(tbChannel.Text);
            if (e.Delta > 0)
                myValue++;
            else if (myValue > 1)
                myValue--;
            tbChannel.Text = myValue + "";
        }

        /// <summary>
        /// Shows the lbEvery label only while the Every model is selected.
        /// </summary>
        private void cbModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBoxItem)cbModel.SelectedItem).Content.ToString().Equals("Every"))
                lbEvery.Visibility = Visibility.Visible;
            else
                lbEvery.Visibility = Visibility.Hidden;
        }
    }
}
