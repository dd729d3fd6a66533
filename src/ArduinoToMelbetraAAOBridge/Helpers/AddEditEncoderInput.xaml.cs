/*
 * Dialog for editing one rotary encoder input, with two pins and a step type chosen by combo
 * index. Each turn direction independently sends either a button id or a script. The right
 * direction uses SendButtonId and SendScript, and the left direction uses SendButtonIdB and
 * SendScriptB. The constructor picks each direction's mode by testing its script for null. Saving
 * clears the unused field of each pair so that test still holds on reopen, then raises
 * OnConfigChanged with a new config and closes.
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
    /// Interaction logic for AddEditEncoderInput.xaml
    /// </summary>
    public partial class AddEditEncoderInput : Window
    {
        #region Events

        public delegate void ConfigChanged(ArduinoInputConfig _args);
        public event ConfigChanged OnConfigChanged;

        #endregion Events

        #region Constructors

        public AddEditEncoderInput(ArduinoInputConfig cfg)
        {
            InitializeComponent();

            if (cfg != null)
            {
                tbPinA.Text = cfg.pin.ToString();
                tbPinB.Text = cfg.pinB.ToString();
                // stepType is used directly as an index into the combo items, so their order must
                // match the stored values.
                cbStepType.SelectedIndex = cfg.stepType;

                // A non-null script selects event mode for the right-turn direction. Otherwise its
                // button id is shown.
                if (cfg.SendScript != null)
                {
                    rbEventRight.IsChecked = true;
                    tbRpnRight.Text = cfg.SendScript;
                }
                else
                {
                    rbButtonRight.IsChecked = true;
                    tbButtonNumberRight.Text = cfg.SendButtonId.ToString();
                }

                // Same test for the left-turn direction, using the B fields.
                if (cfg.SendScriptB != null)
                {
                    rbEventLeft.IsChecked = true;
                    tbRpnLeft.Text = cfg.SendScriptB;
                }
                else
                {
                    rbButtonLeft.IsChecked = true;
                    tbButtonNumberLeft.Text = cfg.SendButtonIdB.ToString();
                }
            }
        }

        #endregion Constructors

        #region Methods

        private void textBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox _s = (TextBox)sender;
            int _intVal = int.Parse(_s.Text);

            // The wheel changes the value by one within 1..128. Values past a limit are not pushed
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
            cfg.type = REQUEST_TYPE.ENCODER; 
            cfg.pin = byte.Parse(tbPinA.Text);
            cfg.pinB = byte.Parse(tbPinB.Text);
            // With nothing selected, SelectedIndex is -1 and Convert.ToByte throws
            // OverflowException.
            cfg.stepType = Convert.ToByte(cbStepType.SelectedIndex);

            // Button mode nulls the script and event mode zeroes the id, keeping the null test in
            // the constructor valid.
            if (rbButtonRight.IsChecked.Value)
            {
                cfg.SendButtonId = int.Parse(tbButtonNumberRight.Text);
                cfg.SendScript = null;
            }
            else
            {
                cfg.SendButtonId = 0;
                cfg.SendScript = tbRpnRight.Text;
            }

            // The left direction is handled independently, so one side can send a button while the
            // other runs a script.
            if (rbButtonLeft.IsChecked.Value)
            {
                cfg.SendButtonIdB = int.Parse(tbButtonNumberLeft.Text);
                cfg.SendScriptB = null;
            }
            else
            {
                cfg.SendButtonIdB = 0;
                cfg.SendScriptB = tbRpnLeft.Text;
            }

            // The event carries a new config. Without a subscriber, the edit is discarded.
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
