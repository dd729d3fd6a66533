/*
 * Modal list editor for one Device's output configurations. The constructor makes sure an output
 * list exists. The add buttons open a digital, LCD, LED or analog editor with null and append the
 * result. A double-click opens the editor for the entry's OUTPUT_TYPE, passing that entry, and
 * stores the result at the same index. The list box is rebuilt from the list after each change, so
 * box positions stay equal to list positions.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArduinoToMelbetraAAOBridge.Helpers
{
    /// <summary>
    /// Interaction logic for ManageOutputs.xaml
    /// </summary>
    public partial class ManageOutputs : Window
    {
        /// <summary>
        /// The window edits this Device's output list in place, so every add, edit and delete
        /// lands on the caller's object at once.
        /// </summary>
        private Device myDevice;
        public ManageOutputs(Device myDevice)
        {
            InitializeComponent();
            this.myDevice = myDevice;
            // A device with no output list gets an empty one, so appends need no null check; the
            // new list stays on the caller's Device.
            if(this.myDevice.outputs == null)
                this.myDevice.outputs = new System.Collections.Generic.List<ArduinoOutputConfig>();

            this.Loaded += ManageOutputs_Loaded;
            this.Title = "Manage outputs for " + myDevice.DeviceName;
        }

        private void ManageOutputs_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateListbox();
        }

        /// <summary>
        /// Clears and refills the box in list order. Delete and the edit callback rely on box index
        /// i being list index i.
        /// </summary>
        private void PopulateListbox() {
            lbOutputs.Items.Clear();
            foreach (ArduinoOutputConfig item in myDevice.outputs)
            {
                lbOutputs.Items.Add(item);
            }
        }

        private void bAddDigital_Click(object sender, RoutedEventArgs e)
        {
            AddEditDigitalOutput mDlg = new AddEditDigitalOutput(null);
            mDlg.OnConfigChanged += MDlg_OnNewConfig;
            mDlg.Owner = this;
            mDlg.ShowDialog();
        }

        /// <summary>
        /// Callback for every add dialog; a new entry goes to the end, so a third output lands at
        /// index 2.
        /// </summary>
        private void MDlg_OnNewConfig(ArduinoOutputConfig _args)
        {
            myDevice.outputs.Add(_args);
            PopulateListbox();
        }

        /// <summary>
        /// SelectedIndex is -1 with no selection, so delete does nothing then.
        /// </summary>
        private void bDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbOutputs.SelectedIndex >= 0)
            {
                myDevice.outputs.RemoveAt(lbOutputs.SelectedIndex);
                PopulateListbox();
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void lbOutputs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(lbOutputs.SelectedIndex >= 0)
            {
                ArduinoOutputConfig config = (ArduinoOutputConfig)lbOutputs.SelectedItem;
                // Each of the four OUTPUT_TYPE values opens its own editor with the existing
                // config. That editor reports through MDlg_OnConfigChanged, not MDlg_OnNewConfig,
                // so the entry is replaced rather than added.
                switch (config.type)
                {
                    case OUTPUT_TYPE.DIGITAL:

                        AddEditDigitalOutput mDlg = new AddEditDigitalOutput(config);
                        mDlg.OnConfigChanged += MDlg_OnConfigChanged;
                        mDlg.Owner = this;
                        mDlg.ShowDialog();
                        break;
                    case OUTPUT_TYPE.LCD:
                        AddEditLcdOutput aeLcd = new AddEditLcdOutput(config);
                        aeLcd.OnConfigChanged += MDlg_OnConfigChanged;
                        aeLcd.Owner = this;
                        aeLcd.ShowDialog();
                        break;

                    case OUTPUT_TYPE.LED:
                        AddEditLedOutput aeLed = new AddEditLedOutput(config);
                        aeLed.OnConfigChanged += MDlg_OnConfigChanged;
                        aeLed.Owner = this;
                        aeLed.ShowDialog();
                        break;
                    case OUTPUT_TYPE.ANALOG:
                        AddEditAnalogOutput aeAnalog = new AddEditAnalogOutput(config);
                        aeAnalog.OnConfigChanged += MDlg_OnConfigChanged;
                        aeAnalog.Owner = this;
                        aeAnalog.ShowDialog();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes over the entry at the selected index. ShowDialog blocks this window, so the index
        /// is still the one that was double-clicked.
        /// </summary>
        private void MDlg_OnConfigChanged(ArduinoOutputConfig _args)
        {
            myDevice.outputs[lbOutputs.SelectedIndex] = _args;
            PopulateListbox();
        }

        private void bAddLcd_Click(object sender, RoutedEventArgs e)
        {
            AddEditLcdOutput mDlg = new AddEditLcdOutput(null);
            mDlg.OnConfigChanged += MDlg_OnNewConfig;
            mDlg.Owner = this;
            mDlg.ShowDialog();
        }

        private void bAddLed_Click(object sender, RoutedEventArgs e)
        {
            AddEditLedOutput mDlg = new AddEditLedOutput(null);
            mDlg.OnConfigChanged += MDlg_OnNewConfig;
            mDlg.Owner = this;
            mDlg.ShowDialog();
        }

        private void bAddAnalog_Click(object sender, RoutedEventArgs e)
        {
            AddEditAnalogOutput mDlg = new AddEditAnalogOutput(null);
            mDlg.OnConfigChanged += MDlg_OnNewConfig;
            mDlg.Owner = this;
            mDlg.ShowDialog();
        }
    }
}
