/*
 * Dialog for editing one LCD output. Column and row counts go in text boxes, and the output
 * definition is kept as raw text. Saving parses the counts into a new ArduinoOutputConfig, raises
 * OnConfigChanged and closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ArduinoToMelbetraAAOBridge.Helpers
{
    /// <summary>
    /// Interaction logic for AddEditLcdOutput.xaml
    /// </summary>
    public partial class AddEditLcdOutput : Window
    {
        #region Events

        public delegate void ConfigChanged(ArduinoOutputConfig _args);
        public event ConfigChanged OnConfigChanged;

        #endregion Events

        #region Constructors

        public AddEditLcdOutput(ArduinoOutputConfig cfg)
        {
            InitializeComponent();

            if (cfg != null)
            {
                tbCols.Text = cfg.columns.ToString();
                tbRows.Text = cfg.rows.ToString();
                // Unlike the analog and digital dialogs, the definition is shown and saved
                // unchanged, with no parsing or wrapping.
                tbRpn.Text = cfg.outStringDef;
            }
        }

        #endregion Constructors

        #region Methods

        private void textBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox _s = (TextBox)sender;
            int _intVal = int.Parse(_s.Text);

            // The wheel adjusts the value one step within 1..128. Values past a limit are not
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
            cfg.type = OUTPUT_TYPE.LCD;
            // byte.Parse throws for text that is empty, non-numeric or above 255. A typed value is
            // therefore not limited to the wheel's 1..128 range.
            cfg.columns = byte.Parse(tbCols.Text);
            cfg.rows = byte.Parse(tbRows.Text);
            cfg.outStringDef = tbRpn.Text;

            // Subscribers receive the new object. Without one, the edit is dropped.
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
