/*
 * Modal list editor for one Device's input configurations, working directly on myDevice.inputs.
 * The add buttons open a digital, analog or encoder editor with null and append whatever it
 * returns. A double-click opens the editor that matches the entry's type, passing that entry, and
 * writes the result back at the same position. After every change the list box is rebuilt from the
 * list, which keeps list box indexes equal to list indexes.
 */
using System.Windows;
using System.Windows.Input;

namespace ArduinoToMelbetraAAOBridge.Helpers
{
    /// <summary>
    /// Interaction logic for ManageInputs.xaml
    /// </summary>
    public partial class ManageInputs : Window
    {
        private Device myDevice;
        public ManageInputs(Device myDevice)
        {
            InitializeComponent();
            this.myDevice = myDevice;
            // A device with no input list gets an empty one here, so the add handlers can append
            // without a null check; the new list stays on the caller's Device.
            if(this.myDevice.inputs == null)
                this.myDevice.inputs = new System.Collections.Generic.List<ArduinoInputConfig>();

            // The list box is filled on Loaded; the title uses the device name as it is at
            // construction.
            this.Loaded += ManageInputs_Loaded;
            this.Title = "Manage inputs for " + myDevice.DeviceName;
        }

        private void ManageInputs_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateListbox();
        }

        /// <summary>
        /// Rebuilds the box from myDevice.inputs in order, so position i in the box is index i in
        /// the list. bDelete_Click and MDlg_OnConfigChanged rely on that match.
        /// </summary>
        private void PopulateListbox() {
            lbInputs.Items.Clear();
            foreach (ArduinoInputConfig item in myDevice.inputs)
            {
                lbInputs.Items.Add(item);
            }
        }

        private void bAddDigital_Click(object sender, RoutedEventArgs e)
        {
            AddEditDigitalInput mDlg = new AddEditDigitalInput(null);
            mDlg.OnConfigChanged += MDlg_OnNewConfig;
            mDlg.Owner = this;
            mDlg.ShowDialog();
        }

        /// <summary>
        /// Shared callback for all three add dialogs; each new config goes to the end of the list.
        /// </summary>
        private void MDlg_OnNewConfig(ArduinoInputConfig _args)
        {
            myDevice.inputs.Add(_args);
            PopulateListbox();
        }

        private void bAddAnalog_Click(object sender, RoutedEventArgs e)
        {
            AddEditAnalogInput mDlg = new AddEditAnalogInput(null);
            mDlg.OnConfigChanged += MDlg_OnNewConfig;
            mDlg.Owner = this;
            mDlg.ShowDialog();
        }

        private void bDelete_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so delete does nothing then.
            if (lbInputs.SelectedIndex >= 0)
            {
                myDevice.inputs.RemoveAt(lbInputs.SelectedIndex);
                PopulateListbox();
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void lbInputs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(lbInputs.SelectedIndex >= 0)
            {
                ArduinoInputConfig config = (ArduinoInputConfig)lbInputs.SelectedItem;
                // Each type opens its own editor, which reports back through MDlg_OnConfigChanged
                // so the entry is replaced rather than added. KEYPRESS entries match no case and
                // open nothing.
                switch (config.type)
                {
                    case REQUEST_TYPE.DIGITAL:
                        AddEditDigitalInput mDlg = new AddEditDigitalInput(config);
                        mDlg.OnConfigChanged += MDlg_OnConfigChanged;
                        mDlg.Owner = this;
                        mDlg.ShowDialog();
                        break;
                    case REQUEST_TYPE.ANALOG:
                        AddEditAnalogInput aeInput = new AddEditAnalogInput(config);
                        aeInput.OnConfigChanged += MDlg_OnConfigChanged;
                        aeInput.Owner = this;
                        aeInput.ShowDialog();
                        break;
                    case REQUEST_TYPE.ENCODER:
                        AddEditEncoderInput aeEnc = new AddEditEncoderInput(config);
                        aeEnc.OnConfigChanged += MDlg_OnConfigChanged;
                        aeEnc.Owner = this;
                        aeEnc.ShowDialog();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the entry at the list box selection. The editor is modal, so the selection
        /// cannot change between the double-click and this callback.
        /// </summary>
        private void MDlg_OnConfigChanged(ArduinoInputConfig _args)
        {
            myDevice.inputs[lbInputs.SelectedIndex] = _args;
            PopulateListbox();
        }

        private void bAddRotary_Click(object sender, RoutedEventArgs e)
        {
            AddEditEncoderInput mDlg = new AddEditEncoderInput(null);
            mDlg.OnConfigChanged += MDlg_OnNewConfig;
            mDlg.Owner = this;
            mDlg.ShowDialog();
        }
    }
}
