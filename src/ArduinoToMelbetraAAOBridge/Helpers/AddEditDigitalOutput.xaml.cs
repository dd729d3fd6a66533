/*
 * Dialog for editing one digital output mapping. The constructor fills the pin box and splits the
 * stored definition into a variable-type prefix, which keeps its colon, and the remaining text.
 * Saving rebuilds the definition in the same shape, raises OnConfigChanged with a new config, and
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ArduinoToMelbetraAAOBridge.Helpers
{
    /// <summary>
    /// Interaction logic for AddEditDigitalOutput.xaml
    /// </summary>
    public partial class AddEditDigitalOutput : Window
    {
        #region Events

        public delegate void ConfigChanged(ArduinoOutputConfig _args);
        public event ConfigChanged OnConfigChanged;

        #endregion Events

        #region Constructors

        public AddEditDigitalOutput(ArduinoOutputConfig cfg)
        {
            InitializeComponent();

            if (cfg != null)
            {
                tbPin.Text = cfg.pin.ToString();

                var outDef = cfg.outStringDef;
                // For "(L:X, Number)", IndexOf returns 2 and Substring(1, 2) gives "L:". The colon
                // stays in the prefix because saving joins the parts without inserting one. Input
                // with no ':' makes Substring throw.
                var varType = outDef.Substring(1, outDef.IndexOf(":"));
                outDef = outDef.Substring(outDef.IndexOf(":") + 1);
                // Removes the trailing ')', leaving "X, Number" for the simvar box.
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

            // The wheel moves the value one step within 1..128. A value past a limit stays put in
            // that direction, and non-numeric text makes int.Parse throw.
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
            cfg.type = OUTPUT_TYPE.DIGITAL;
            cfg.pin = byte.Parse(tbPin.Text);
            
            // Text without a comma gets ", Number" appended, so "L:" plus "X" saves as "(L:X,
            // Number)". Text with a comma is wrapped unchanged.
            if (tbSimvar.Text.Contains(","))
            {
                cfg.outStringDef = "(" + cbVarType.Text + tbSimvar.Text.Trim() + ")";
            }
            else
            {
                cfg.outStringDef = "(" + cbVarType.Text + tbSimvar.Text.Trim() + ", Number)";
            }
            

            // Subscribers get a new object. Without one, closing drops the edit.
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
