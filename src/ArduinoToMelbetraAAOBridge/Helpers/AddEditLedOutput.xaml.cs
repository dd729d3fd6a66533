/*
 * Dialog for editing one LED output. It holds the data, clock and chip-select pins, the digit
 * count, the brightness, and a raw output definition. The constructor copies an existing config
 * into the boxes. Saving parses each box into a new ArduinoOutputConfig, raises OnConfigChanged
 * with it and closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ArduinoToMelbetraAAOBridge.Helpers
{
    /// <summary>
    /// Interaction logic for AddEditLedOutput.xaml
    /// </summary>
    public partial class AddEditLedOutput : Window
    {
        #region Events

        public delegate void ConfigChanged(ArduinoOutputConfig _args);
        public event ConfigChanged OnConfigChanged;

        #endregion Events

        #region Constructors

        public AddEditLedOutput(ArduinoOutputConfig cfg)
        {
            InitializeComponent();

            if (cfg != null)
            {
                tbDataPin.Text = cfg.dataPin.ToString();
                tbClk.Text = cfg.clkPin.ToString();
                tbCs.Text = cfg.csPin.ToString();
                tbDigits.Text = cfg.numDigits.ToString();
                tbBrightness.Text = cfg.brightness.ToString();
                // The definition is copied as-is, with no parsing.
                tbRpn.Text = cfg.outStringDef;
            }
        }

        #endregion Constructors

        #region Methods

        private void textBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox _s = (TextBox)sender;
            int _intVal = int.Parse(_s.Text);

            // The wheel keeps values one step at a time within 1..128. A value past a limit is not
            // pushed further, and non-numeric text makes int.Parse throw.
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
            cfg.type = OUTPUT_TYPE.LED;
            // Each byte.Parse throws on empty, non-numeric or over-255 text. Parsing stops at the
            // first bad box, and the event is not raised.
            cfg.dataPin = byte.Parse(tbDataPin.Text);
            cfg.clkPin = byte.Parse(tbClk.Text);
            cfg.csPin = byte.Parse(tbCs.Text);
            cfg.numDigits = byte.Parse(tbDigits.Text);
            cfg.brightness = byte.Parse(tbBrightness.Text);
            cfg.outStringDef = tbRpn.Text;

            // The new config goes to subscribers. Without one, closing discards it.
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
