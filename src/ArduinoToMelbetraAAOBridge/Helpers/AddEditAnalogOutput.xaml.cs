/*
 * Dialog for editing one analog output mapping. The constructor fills the pin box and splits an
 * existing output definition into a variable-type prefix and the text after it. The save button
 * builds a new ArduinoOutputConfig from the controls, raises OnConfigChanged with it, and closes
 * the window. Cancel only closes, so callers learn of saved edits only through the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ArduinoToMelbetraAAOBridge.Helpers
{
    /// <summary>
    /// Interaction logic for AddEditAnalogOutput.xaml
    /// </summary>
    public partial class AddEditAnalogOutput : Window
    {
        #region Events

        public delegate void ConfigChanged(ArduinoOutputConfig _args);
        public event ConfigChanged OnConfigChanged;

        #endregion Events

        #region Constructors

        public AddEditAnalogOutput(ArduinoOutputConfig cfg)
        {
            InitializeComponent();

            if (cfg != null)
            {
                tbPin.Text = cfg.pin.ToString();

                var outDef = cfg.outStringDef;
                // varType keeps the colon. For "(A:FOO, Number)", IndexOf gives 2 and Substring(1,
                // 2) yields "A:", which bKeySave_Click concatenates back without adding one. A
                // definition with no ':' makes Substring throw.
                var varType = outDef.Substring(1, outDef.IndexOf(":"));
                outDef = outDef.Substring(outDef.IndexOf(":") + 1);
                // Drops the closing parenthesis, so the simvar box shows "FOO, Number".
                outDef = outDef.Substring(0, outDef.Length - 1);
                cbVarType.Text = varType;
                tbSimvar.Text = outDef;
            }
        }

        #endregion Constructors

        #region Methods

        private void textBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox _s = (TextBox)sender;
            int _intVal = int.Parse(_s.Text);

            // Wheel up stops at 128 and wheel down stops at 1. A value already past a limit is not
            // moved further in that direction. Non-numeric text makes int.Parse throw.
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
            var cfg = new ArduinoOutputConfig();
            cfg.type = OUTPUT_TYPE.ANALOG;
            // byte.Parse throws on text that is not a number from 0 to 255.
            cfg.pin = byte.Parse(tbPin.Text);
            
            // Text that already has a comma is wrapped as typed. Otherwise ", Number" is appended,
            // so type "A:" and "FOO" become "(A:FOO, Number)".
            if (tbSimvar.Text.Contains(","))
            {
                cfg.outStringDef = "(" + cbVarType.Text + tbSimvar.Text.Trim() + ")";
            }
            else
            {
                cfg.outStringDef = "(" + cbVarType.Text + tbSimvar.Text.Trim() + ", Number)";
            }
            

            // Subscribers receive a new config object, not the one passed to the constructor. With
            // no subscriber, the edit is lost when the window closes.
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
