/*
 * Dialog that edits an existing Device. It fills its fields from that device and lets the user
 * open the input and output managers. On save it builds a new Device from the fields plus copies
 * of the current input and output lists, and passes it to OnDeviceEdited subscribers. The window
 * itself never writes toEdit's port, channel, label, model or auto-connect flag. The managers do
 * change toEdit's lists directly, and save copies those lists, so their edits are part of what is
 * saved.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArduinoToMelbetraAAOBridge.Helpers
{
    /// <summary>
    /// Interaction logic for EditDevice.xaml
    /// </summary>
    public partial class EditDevice : Window
    {
        /// <summary>
        /// Device being edited. Its lists are read on save and are handed by reference to the input
        /// and output managers.
        /// </summary>
        private Device toEdit;
        public EditDevice(List<string> comPorts, Device toEdit)
        {
            this.InitializeComponent();
            this.toEdit = toEdit;

            this.cbComPorts.Items.Clear();
            foreach (var item in comPorts)
            {
                this.cbComPorts.Items.Add(item);
            }
            // The device's own port is added after the caller's list, so it can be selected even
            // when it is not among comPorts.
            cbComPorts.Items.Add(toEdit.ComPort);
            cbComPorts.SelectedItem = toEdit.ComPort;

            cbAutoConnect.IsChecked = toEdit.AutoConnect;
            tbChannel.Text = toEdit.Channel + "";
            tbLabel.Text = toEdit.DeviceName;
            // The model combo box is set by display text, using the same strings that
            // bKeyAdd_Click maps back to DEVICE_TYPE.
            if (toEdit.devtype == DEVICE_TYPE.ARDUINO_MEGA)
                cbModel.Text = "Mega2560";
            else if (toEdit.devtype == DEVICE_TYPE.ARDUINO_NANO)
                cbModel.Text = "Nano R3";
            else if (toEdit.devtype == DEVICE_TYPE.ARDUINO_UNO)
                cbModel.Text = "Uno R3";
            else if (toEdit.devtype == DEVICE_TYPE.ARDUINO_PRO_MICRO)
                cbModel.Text = "Micro";
            else if (toEdit.devtype == DEVICE_TYPE.ARDUINO_EVERY)
                cbModel.Text = "Every";
        }

        /// <summary>
        /// Raised with the replacement Device on save. toEdit keeps its old field values, so
        /// subscribers must store or apply the new object.
        /// </summary>
        public event DeviceEdited OnDeviceEdited;

        public delegate void DeviceEdited(Device _args);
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
            // Only a selected port and a non-empty label are checked here; the model is read from
            // the current selection.
            if (cbComPorts.SelectedItem != null && tbLabel.Text != null && tbLabel.Text.Length > 0)
            {
                var newConfig = new Device();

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
                // int.Parse throws on text that is not a whole number.
                newConfig.Channel = int.Parse(this.tbChannel.Text);
                newConfig.DeviceName = this.tbLabel.Text;
                newConfig.AutoConnect = (bool)cbAutoConnect.IsChecked;

                // New lists are created and filled from toEdit's lists, so the replacement owns
                // its own lists holding the same entries; a null list on toEdit becomes an empty
                // one.
                newConfig.inputs = new List<ArduinoInputConfig>();
                if (toEdit.inputs != null)
                    newConfig.inputs.AddRange(toEdit.inputs);

                newConfig.outputs = new List<ArduinoOutputConfig>();
                if (toEdit.outputs != null)
                    newConfig.outputs.AddRange(toEdit.outputs);

                if (this.OnDeviceEdited != null)
                {
                    this.OnDeviceEdited(newConfig);
                }

                this.Close();
            }
        }

        /// <summary>
        /// Same wheel rule as the add dialog: up adds one, down subtracts one only while the value
        /// is above 1.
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
        /// The input manager is modal and edits toEdit.inputs in place. Its changes are therefore
        /// already on toEdit before this window saves, and they stay there even if this window is
        /// then cancelled.
        /// </summary>
        private void bInputs_Click(object sender, RoutedEventArgs e)
        {
            if (toEdit != null)
            {
                ManageInputs mIn = new ManageInputs(toEdit);
                mIn.Owner = this;
                mIn.ShowDialog();
            }
        }

        /// <summary>
        /// The output manager is modal and edits toEdit.outputs in place, so its changes remain on
        /// toEdit whether or not this window saves.
        /// </summary>
        private void bOutputs_Click(object sender, RoutedEventArgs e)
        {
            if (toEdit != null)
            {
                ManageOutputs mOut = new ManageOutputs(toEdit);
                mOut.Owner = this;
                mOut.ShowDialog();
            }
        }

        private void cbModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBoxItem)cbModel.SelectedItem).Content.ToString().Equals("Every"))
                lbEvery.Visibility = Visibility.Visible;
            else
                lbEvery.Visibility = Visibility.Hidden;
        }
    }
}
