/*
 * Shows and edits the web API ID, address and port held by the Definitions singleton. The
 * constructor loads the current values. When pipesOn is set, the address and port boxes are
 * disabled and only the ID stays editable. Save stores the values on Definitions without calling
 * WriteXML, then closes; Cancel closes with nothing changed.
 */
namespace ArduinoToMelbetraAAOBridge.Settings {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    /// <summary>
    /// Interaction logic for Profile.xaml
    /// </summary>
    public partial class Profile : Window {
        public Profile(bool pipesOn) {
            this.InitializeComponent();
            // Display existing config
            tbDevId.Text = Definitions.Instance.WebApiID.ToString();
            tbWebAddress.Text = Definitions.Instance.WebApiIP;
            tbWebPort.Text = Definitions.Instance.WebApiPort.ToString();
            if (pipesOn) {
                tbWebAddress.IsEnabled = false;
                tbWebPort.IsEnabled = false;
            }
        }
        
        private void bCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        
        private void bSave_Click(object sender, RoutedEventArgs e) {
            // Both boxes must hold Int32 text; an empty or out-of-range one saves nothing and keeps
            // the dialog open.
            if (!int.TryParse(tbDevId.Text, out int devId) || !int.TryParse(tbWebPort.Text, out int webPort)) {
                return;
            }
            Definitions.Instance.WebApiID = devId;
            // The address is stored exactly as typed, with no format check.
            Definitions.Instance.WebApiIP = tbWebAddress.Text;
            Definitions.Instance.WebApiPort = webPort;
            this.Close();
        }
        
        private void tbDevId_TextChanged(object sender, TextCompositionEventArgs e) {
            // Int32.Parse throws for input that is not a whole number, such as "a" or ".", and the
            // catch then marks the text event handled.
            try {
                Int32.Parse(e.Text);
            }
            catch {
                e.Handled = true;
            }
        }
        
        private void tbWebPort_TextChanged(object sender, TextCompositionEventArgs e) {
            // Same whole-number test as tbDevId_TextChanged, applied to the port box.
            try {
                Int32.Parse(e.Text);
            }
            catch {
                e.Handled = true;
            }
        }
    }
}
