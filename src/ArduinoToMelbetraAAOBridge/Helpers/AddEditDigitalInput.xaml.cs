/*
 * Dialog for editing one digital input mapping. Each input either sends a button id or a script.
 * The constructor picks the mode from whether SendScript is null, and fills the pin, pin mode and
 * reverse flag. Saving builds a new ArduinoInputConfig from the controls, clears the field of the
 * unused mode so the same null test restores the mode on reopen, raises OnConfigChanged, and
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ArduinoDriver.SerialProtocol;

namespace ArduinoToMelbetraAAOBridge.Helpers
{
    /// <summary>
    /// Interaction logic for AddEditDigitalInput.xaml
    /// </summary>
    public partial class AddEditDigitalInput : Window
    {
        #region Events

        public delegate void ConfigChanged(ArduinoInputConfig _args);
        public event ConfigChanged OnConfigChanged;

        #endregion Events

        #region Constructors

        public AddEditDigitalInput(ArduinoInputConfig cfg)
        {
            InitializeComponent();

            if (cfg != null)
            {
                tbPin.Text = cfg.pin.ToString();

                if (cfg.SendScript != null)
                {
                    rbEvent.IsChecked = true;
                    // A non-null script, even an empty one, selects event mode.
                    tbRpn.Text = cfg.SendScript;
                }
                else
                {
                    rbButton.IsChecked = true;
                    tbButtonNumber.Text = cfg.SendButtonId.ToString();
                }
                // Setting Text selects the combo item whose text equals the enum name, so item
                // texts must match the PinMode names.
                cbPinMode.Text = cfg.PinMode.ToString();
                cbReverse.IsChecked = cfg.reversed;
            }
        }

        #endregion Constructors

        #region Methods

        private void textBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox _s = (TextBox)sender;
            int _intVal = int.Parse(_s.Text);

            // Wheel up stops at 128 and wheel down stops at 1. Values past a limit are not pushed
            // further, and non-numeric text makes int.Parse throw.
            if (e.Delta > 0 && _intVal < 128)
            {
                _intVal++;
            }
            else
            {
                if (e.Delta < 0 && _intVal > 1)
                    _intVal--;
            }

            _s.Text = _intVal.ToString();
        }

        private void bKeySave_Click(object sender, RoutedEventArgs e)
        {
            var cfg = new ArduinoInputConfig();
            cfg.type = REQUEST_TYPE.DIGITAL;
            cfg.pin = byte.Parse(tbPin.Text);
            // The match is on the item's Content text. Only the exact string "Input" maps to
            // Input; any other item maps to Output.
            cfg.PinMode = ((ComboBoxItem)cbPinMode.SelectedItem).Content.Equals("Input") ? PinMode.Input : PinMode.Output;

            // Exactly one of SendButtonId and SendScript carries meaning. Button mode nulls the
            // script, which the constructor relies on. Event mode zeroes the id.
            if (rbButton.IsChecked.Value)
            {
                cfg.SendButtonId = int.Parse(tbButtonNumber.Text);
                cfg.SendScript = null;
            }
            else
            {
                cfg.SendButtonId = 0;
                // An empty script box stores an empty string, not null, so a reopened dialog still
                // shows event mode.
                cfg.SendScript = tbRpn.Text;
            }
            cfg.reversed = cbReverse.IsChecked.Value;

            // The event carries a freshly built config. Without a subscriber, the values are
            // discarded on close.
            if (OnConfigChanged != null)
            {
                OnConfigChanged(cfg);
            }

            this.Close();
        }

        private void bCancelKeyMod_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion Methods
    }
}
