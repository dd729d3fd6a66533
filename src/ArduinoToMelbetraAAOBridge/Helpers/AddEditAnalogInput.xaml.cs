/*
 * Edits one analog input: the constructor fills the pin, then either the script box (event mode)
 * or the button-number box, from an existing config, or leaves the form blank for a new one. Save
 * builds a fresh ArduinoInputConfig of type ANALOG from the boxes, hands it to OnConfigChanged
 * subscribers and closes. Cancel closes without raising the event, so subscribers only ever see
 * saved values. The mouse-wheel handler nudges a numeric box by one.
 */
namespace ArduinoToMelbetraAAOBridge.Helpers {
    using ArduinoToMelbetraAAOBridge.Settings;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    /// <summary>
    /// Interaction logic for AddEditAnalogInput.xaml
    /// </summary>
    public partial class AddEditAnalogInput : Window {
        
        public delegate void ConfigChanged(ArduinoInputConfig _args);

        public event ConfigChanged OnConfigChanged;

        public AddEditAnalogInput(ArduinoInputConfig cfg) {
            this.InitializeComponent();
            if (cfg != null) {
                tbPin.Text = cfg.pin.ToString();
                if (cfg.SendScript != null) {
                    rbEvent.IsChecked = true;
                    tbRpn.Text = cfg.SendScript;
                }
                else {
                    rbButton.IsChecked = true;
                    tbButtonNumber.Text = cfg.SendButtonId.ToString();
                }
            }
        }

        /// <summary>
        /// Increment/decrement via mouse wheel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_MouseWheel(object sender, MouseWheelEventArgs e) {
            var tb = (TextBox)sender;
            var v = int.Parse(tb.Text);
            // Steps stay within 1 to 128 only when starting inside that range: 128 wheel-up stays
            // 128 and 1 wheel-down stays 1, but 200 wheel-down becomes 199.
            if (e.Delta > 0 && v < 128) {
                v++;
            }

            else if (e.Delta < 0 && v > 1) {
                v--;
            }

            tb.Text = v.ToString();
        }

        private void bKeySave_Click(object sender, RoutedEventArgs e) {
            var args = new ArduinoInputConfig();
            args.type = REQUEST_TYPE.ANALOG;
            // Convert.ToByte accepts pin text only from 0 to 255.
            args.pin = Convert.ToByte(tbPin.Text);
            if (rbButton.IsChecked.Value) {
                args.SendButtonId = Convert.ToInt32(tbButtonNumber.Text);
                // A null script is what the constructor reads as button mode when the config is
                // reopened, so it must be cleared here.
                args.SendScript = null;
            }
            else {
                args.SendButtonId = 0;
                args.SendScript = tbRpn.Text;
            }
            // The event fires before Close, so the subscriber receives the config while the dialog
            // is still open.
            if (OnConfigChanged != null) {
                OnConfigChanged(args);
            }
            this.Close();
        }

        private void bCancelKeyMod_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
