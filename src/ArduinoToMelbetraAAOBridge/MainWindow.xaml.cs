/*
 * Hosts the panel of configured Arduino devices and moves their inputs to a simulator add-on and
 * the add-on's variable values back to the devices' outputs. When started with exactly two
 * command-line arguments it opens two anonymous pipe handles and exchanges JSON over them.
 * Otherwise it probes a web API every five seconds and exchanges JSON over HTTP once a probe
 * succeeds. Each exchange drains queued device inputs into the shared apiComm object, sends it,
 * copies returned variable values into it and then drives the digital, analog, LCD and
 * seven-segment outputs. Display strings are expanded by EvalDisplayString with %expression%
 * blocks, and the variables they name are registered into apiComm the first time a string is met.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ArduinoToMelbetraAAOBridge.Helpers;
using ArduinoToMelbetraAAOBridge.JSON;
using ArduinoToMelbetraAAOBridge.Settings;
using Newtonsoft.Json;

namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Backing field for Instance; the constructor is private, so Instance is the only way to
        /// obtain the window.
        /// </summary>
        static MainWindow instance;
        /// <summary>
        /// Shared configuration object holding the device list and settings; it is read in the
        /// constructor and written back after every edit, add, removal and on closing.
        /// </summary>
        Settings.Definitions profile = Definitions.Instance;
        public readonly ConcurrentQueue<ArduinoInputAction> _arduinoErrors = new ConcurrentQueue<ArduinoInputAction>();
        /// <summary>
        /// Drained on the UI thread by UpdateTimer_Tick; being a concurrent queue, it can be filled
        /// from other threads while the tick empties it.
        /// </summary>
        public readonly ConcurrentQueue<ArduinoInputAction> _arduinoEvents = new ConcurrentQueue<ArduinoInputAction>();
        /// <summary>
        /// Serial port names found at load, plus COM99 in debug mode; handed to the add and edit
        /// dialogs, and adding a device is refused while it is empty.
        /// </summary>
        public List<string> comPorts = new List<string>();
        /// <summary>
        /// Output definitions whose variables have already been registered. The first time
        /// UpdatePanels meets an LCD or LED definition it only registers the variables, and the
        /// string is displayed from the following update on.
        /// </summary>
        public List<string> checkedStrings = new List<string>();
        /// <summary>
        /// Filled and emptied by the device controls' select and deselect events, and consumed by
        /// bRemoveDevice_Click.
        /// </summary>
        List<Device> selectedDevices = new List<Device>();
        int devIdx = 1;
        /// <summary>
        /// Device being edited; set on double-click before the dialog opens, merged into by
        /// OnDeviceEdited and cleared when the dialog closes.
        /// </summary>
        Device changingDevice;
        /// <summary>
        /// Runs the 100 ms exchange; in pipe mode it starts at load, in web mode only after a
        /// successful probe.
        /// </summary>
        DispatcherTimer updateTimer;
        /// <summary>
        /// Web-mode probe, ticking every five seconds; it is never started in pipe mode.
        /// </summary>
        DispatcherTimer apiTimer;
        /// <summary>
        /// Client ends of the anonymous pipes whose handles arrive on the command line; they are
        /// null in web mode.
        /// </summary>
        AnonymousPipeClientStream readPipe;
        AnonymousPipeClientStream writePipe;
        /// <summary>
        /// True only when both pipes were opened; it selects pipe mode over web mode everywhere in
        /// this class.
        /// </summary>
        public bool PipesOn = false;
        /// <summary>
        /// The single object serialized on every exchange. getvars and getstringvars persist and
        /// receive values from the add-on, while buttons, triggers, scripts and setvars hold
        /// one-shot entries that are cleared after each send.
        /// </summary>
        CommObject apiComm;
        /// <summary>
        /// Evaluates the expression text found between two '%' signs in a display string.
        /// </summary>
        RPNParser rPars = new RPNParser();
        /// <summary>
        /// Receives one pipe read of at most 65535 bytes; a longer message arrives over several
        /// reads.
        /// </summary>
        byte[] inBuffer = new byte[65535];

        /// <summary>
        /// Creates the window on first access and returns the same one afterwards.
        /// </summary>
        public static MainWindow Instance
        {
            get
            {
                if (instance == null)
                    instance = new MainWindow();
                return instance;
            }
        }

        /// <summary>
        /// Reads the configuration before InitializeComponent so the title can show its version.
        /// Both timers are only created here; MainWindow_Loaded decides which one starts.
        /// </summary>
        private MainWindow()
        {
            profile.ReadXML();
            profile.logIt("Config read " + profile.ArduinoDevices.Count.ToString() + " devices");
            InitializeComponent();
            Title = "Arduino to AxisAndOhs Bridge " + profile.version;
            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;
            apiTimer = new DispatcherTimer();
            apiTimer.Interval = new TimeSpan(0, 0, 0, 0, 5000);
            apiTimer.Tick += ApiTimer_Tick;

            updateTimer = new DispatcherTimer();
            updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            updateTimer.Tick += UpdateTimer_Tick;
            apiComm = new CommObject();
            apiComm.getvars = new List<SimVar>();
            apiComm.setvars = new List<SimVar>();
            apiComm.getstringvars = new List<SimStringVar>();
            apiComm.axis = new List<Axis>();
            apiComm.buttons = new List<ArduinoToMelbetraAAOBridge.JSON.Button>();
            apiComm.triggers = new List<ArduinoToMelbetraAAOBridge.JSON.Trigger>();
            apiComm.scripts = new List<Script>();
            // numberFormat gives '.' as the decimal separator whatever the system locale, for the
            // arduinoval substitution and the numeric display formats.
            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;
        }

        public CultureInfo culture;
        public NumberFormatInfo numberFormat;

        /// <summary>
        /// Stops both timers first so no tick runs against pipes that are being closed, then saves
        /// the configuration, closes the pipes and every device control, and stores the window
        /// position. Failures while closing pipes or saving the position are ignored.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            apiTimer.Stop();
            updateTimer.Stop();
            profile.WriteXML();
            if (readPipe != null)
            { try { readPipe.Close(); } catch { } }
            if (writePipe != null)
            { try { writePipe.Close(); } catch { } }
            // Each child is cast to ArduinoDeviceControl, which holds because this class adds no
            // other kind of element to devicePanel.
            foreach (ArduinoDeviceControl adc in devicePanel.Children)
            {
                adc.Close();
            }
            try
            {
                ArduinoToMelbetraAAOBridge.Properties.Settings.Default.MainWindowLocationLeft = Left;
                ArduinoToMelbetraAAOBridge.Properties.Settings.Default.MainWindowLocationTop = Top;
                ArduinoToMelbetraAAOBridge.Properties.Settings.Default.Save();
            }
            catch
            { }
        }
        /// <summary>
        /// Chooses the mode, lists serial ports, builds a control for every configured device,
        /// starts the matching timer and restores the window position. Any exception is logged with
        /// its stack trace and the window stays open.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 0 is the executable path, so a length of 3 means two arguments: the
                // add-on's write-pipe handle, then its read-pipe handle.
                string[] args = Environment.GetCommandLineArgs();
                if (args != null && args.Length == 3)
                {
                    try
                    {
                        string AAOWritePipe = args[1];
                        string AAOReadPipe = args[2];
                        readPipe = new AnonymousPipeClientStream(PipeDirection.In, AAOReadPipe);
                        writePipe = new AnonymousPipeClientStream(PipeDirection.Out, AAOWritePipe);
                        PipesOn = true;
                    }
                    catch
                    {
                        profile.logIt("Pipe error - cannot connect to AAO");
                        // The process ends rather than falling back to web mode when a pipe handle
                        // cannot be opened.
                        System.Environment.Exit(0);
                    }
                }
                profile.logIt("Getting COM ports");
                // Starts empty so that a failing port query leaves comPorts unchanged instead of
                // throwing.
                string[] ports = new string[0];
                try
                {
                    ports = System.IO.Ports.SerialPort.GetPortNames();
                }
                catch { };

                if (ports.Length > 0)
                {
                    profile.logIt("COM ports found: " + ports.Length.ToString());
                    comPorts.Clear();
                    for (int i = 0; i < ports.Length; i++)
                    {
                        try
                        {
                            string port = ports[i];
                            comPorts.Add(port);
                        }
                        catch { }
                    }
                }
                if (Definitions.DEBUG_MODE)
                {
                    comPorts.Add("COM99");
                }

                if (comPorts.Count == 0)
                {
                    TimedMessageBox timedMessageBox = new TimedMessageBox("No devices found!", 10);
                    timedMessageBox.Owner = this;
                    timedMessageBox.Show();
                }

                profile.logIt("Adding devices: " + profile.ArduinoDevices.Count.ToString());
                foreach (Device aDev in profile.ArduinoDevices)
                {
                    // In pipe mode every device is set to connect by force.
                    if (PipesOn)
                        aDev.ForceConnect = true;
                    aDev.myControl = new ArduinoDeviceControl(aDev);
                    aDev.myControl.OnSelect += DeviceControl_OnSelect;
                    aDev.myControl.OnDeSelect += DeviceControl_OnDeSelect;
                    aDev.myControl.MouseDoubleClick += DeviceControl_MouseDoubleClick;
                    devicePanel.Children.Add(aDev.myControl);
                    profile.logIt("Device " + aDev.DeviceName + " added");
                }

                SortDevicePanel();
                // Pipe mode starts the exchange at once, posts the first read and minimizes the
                // window; web mode waits for the first successful probe.
                if (PipesOn)
                {
                    updateTimer.Start();
                    readPipe.BeginRead(inBuffer, 0, inBuffer.Length, OnDataReceived, readPipe);
                    this.WindowState = WindowState.Minimized;
                }
                else
                {
                    apiTimer.Start();
                }

                profile.logIt("Initialization finished");
                // If the stored position cannot be applied, the window is centered instead.
                try
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = ArduinoToMelbetraAAOBridge.Properties.Settings.Default.MainWindowLocationLeft;
                    Top = ArduinoToMelbetraAAOBridge.Properties.Settings.Default.MainWindowLocationTop;
                }
                catch
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            catch (Exception ex)
            {
                profile.logIt(ex.Message);
                profile.logIt(ex.StackTrace);
            }
        }

        /// <summary>
        /// Disconnects the device before the modal edit dialog opens. The edits are merged into the
        /// existing Device object, so its control keeps the same reference.
        /// </summary>
        private void DeviceControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            changingDevice = ((ArduinoDeviceControl)sender).myDevice;
            ((ArduinoDeviceControl)sender).Disconnect();
            EditDevice editDev = new EditDevice(comPorts, changingDevice);
            editDev.OnDeviceEdited += EditDevDlg_OnDeviceEdited;
            editDev.Closed += EditDevDlg_Closed;
            editDev.Owner = this;
            editDev.ShowDialog();
        }

        /// <summary>
        /// Saves and re-sorts after every edit, since the device name that drives the order may
        /// have changed.
        /// </summary>
        private void EditDevDlg_Closed(object sender, EventArgs e)
        {
            profile.WriteXML();
            SortDevicePanel();
            changingDevice = null;
        }

        /// <summary>
        /// Relies on changingDevice having been set by the double-click before the dialog was
        /// shown.
        /// </summary>
        private void EditDevDlg_OnDeviceEdited(Device _args)
        {
            changingDevice.Merge(_args);
        }

        private void DeviceControl_OnDeSelect(Device _args)
        {
            selectedDevices.Remove(_args);
        }

        /// <summary>
        /// Duplicates are not checked, so the list depends on select and deselect events arriving
        /// in pairs.
        /// </summary>
        private void DeviceControl_OnSelect(Device _args)
        {
            selectedDevices.Add(_args);
        }

        /// <summary>
        /// For each selected device, closes its control, unhooks the three handlers, and removes it
        /// from the panel and from the configuration; the configuration is then written once and
        /// the selection cleared.
        /// </summary>
        private void bRemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            foreach (Device aDev in selectedDevices)
            {
                aDev.myControl.Close();
                aDev.myControl.OnSelect -= DeviceControl_OnSelect;
                aDev.myControl.OnDeSelect -= DeviceControl_OnDeSelect;
                aDev.myControl.MouseDoubleClick -= DeviceControl_MouseDoubleClick;
                devicePanel.Children.Remove(aDev.myControl);
                profile.ArduinoDevices.Remove(aDev);
            }
            profile.WriteXML();
            selectedDevices.Clear();
            SortDevicePanel();
        }

        /// <summary>
        /// Does nothing when no serial ports were found.
        /// </summary>
        private void bAddDevice_Click(object sender, RoutedEventArgs e)
        {
            if (comPorts.Count > 0)
            {
                AddDevice addDevDlg = new AddDevice(comPorts);
                addDevDlg.OnDeviceAdded += AddDevDlg_OnDeviceAdded;
                addDevDlg.Closed += AddDevDlg_Closed;
                addDevDlg.Owner = this;
                addDevDlg.ShowDialog();
            }
        }

        /// <summary>
        /// The new device is saved at once but placed at the end of the panel; AddDevDlg_Closed
        /// then re-sorts it.
        /// </summary>
        private void AddDevDlg_OnDeviceAdded(Device dev)
        {
            profile.ArduinoDevices.Add(dev);
            dev.myControl = new ArduinoDeviceControl(dev);
            dev.myControl.OnSelect += DeviceControl_OnSelect;
            dev.myControl.OnDeSelect += DeviceControl_OnDeSelect;
            dev.myControl.MouseDoubleClick += DeviceControl_MouseDoubleClick;
            devicePanel.Children.Add(dev.myControl);
            profile.WriteXML();
        }

        private void AddDevDlg_Closed(object sender, EventArgs e)
        {
            SortDevicePanel();
        }

        /// <summary>
        /// Copies the controls out, sorts the copy and refills the panel. Named devices come first
        /// in CompareTo order and unnamed ones last, and controls without a device compare equal.
        /// For example, names "B", null and "A" end up as "A", "B", null.
        /// </summary>
        private void SortDevicePanel()
        {
            List<ArduinoDeviceControl> devControls = new List<ArduinoDeviceControl>();
            foreach (ArduinoDeviceControl adc in devicePanel.Children)
            {
                devControls.Add(adc);
            }

            devControls.Sort((x, y) =>
            {
                if (x.myDevice != null && y.myDevice != null)
                {
                    if (x.myDevice.DeviceName == null && y.myDevice.DeviceName != null)
                        return 1;
                    else if (x.myDevice.DeviceName != null && y.myDevice.DeviceName == null)
                        return -1;
                    else if (x.myDevice.DeviceName != null && y.myDevice.DeviceName != null)
                        return x.myDevice.DeviceName.CompareTo(y.myDevice.DeviceName);
                    else
                        return 0;
                }
                else
                    return 0;
            });

            devicePanel.Children.Clear();
            foreach (ArduinoDeviceControl adc in devControls)
            {
                devicePanel.Children.Add(adc);
            }
        }

        /// <summary>
        /// Does nothing while the panel is empty. An empty POST to /webapi that returns without an
        /// exception sets WebAPIOn and starts the update timer. Any failure clears WebAPIOn,
        /// including an error status, which GetResponse reports by throwing. The probe timer keeps
        /// running, so the check repeats every five seconds.
        /// </summary>
        void ApiTimer_Tick(object sender, EventArgs e)
        {
            if (devicePanel.Children == null || devicePanel.Children.Count == 0)
            {
                return;
            }

            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + profile.WebApiIP + ":" + profile.WebApiPort.ToString() + "/webapi?json=");
                request.Method = "POST";
                request.ContentLength = 0;
                response = (HttpWebResponse)request.GetResponse();
                response.Close();
                WebAPIOn = true;
                updateTimer.Start();
            }
            catch
            {
                WebAPIOn = false;
            }
            // Closes the response again if one was obtained; errors from this second close are
            // ignored.
            if (response != null)
            {
                try
                {
                    response.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The dialog is told whether pipe mode is active, and the configuration is saved when it
        /// closes.
        /// </summary>
        private void bConfig_Click(object sender, RoutedEventArgs e)
        {
            Profile prof = new Profile(PipesOn);
            prof.Closing += ProfileDlg_Closing;
            prof.Owner = this;
            prof.ShowDialog();
        }

        private void ProfileDlg_Closing(object sender, CancelEventArgs e)
        {
            profile.WriteXML();
        }
        /// <summary>
        /// Set by ApiTimer_Tick; while both it and PipesOn are false, update ticks do nothing.
        /// </summary>
        public bool WebAPIOn = false;
        /// <summary>
        /// Drains every queued input into apiComm and sends it over the active channel. A script
        /// input has each "arduinoval" replaced by the value in en-US format, so a value of 3 turns
        /// "arduinoval (&gt;K:X)" into "3 (&gt;K:X)". Any other input becomes a button entry tagged
        /// with the configured WebApiID.
        /// </summary>
        void UpdateTimer_Tick(object sender, EventArgs e)
        {
            if (WebAPIOn || PipesOn)
            {
                ArduinoInputAction action;
                while (_arduinoEvents.TryDequeue(out action))
                {
                    if (action.script != null)
                    {
                        Script script = new Script();
                        script.code = action.script.Replace("arduinoval", action.value.ToString(numberFormat));
                        apiComm.scripts.Add(script);
                    }
                    else
                    {
                        ArduinoToMelbetraAAOBridge.JSON.Button button = new ArduinoToMelbetraAAOBridge.JSON.Button();
                        button.dev = profile.WebApiID;
                        button.chn = action.channel;
                        button.btn = action.button;
                        button.bval = action.value;
                        apiComm.buttons.Add(button);
                    }
                }
                // Pipe mode writes the whole JSON in one write and waits for the reader to drain
                // it. It then returns without updating the panels, which happens when the reply
                // reaches OnDataReceived.
                if (PipesOn)
                {
                    byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(apiComm));
                    writePipe.Write(data, 0, data.Length);
                    writePipe.WaitForPipeDrain();
                    apiComm.buttons.Clear();
                    apiComm.triggers.Clear();
                    apiComm.scripts.Clear();
                    apiComm.setvars.Clear();
                    return;
                }
                else
                {
                    HttpWebResponse response = null;
                    try
                    {
                        // In web mode the request is sent as a GET with the JSON, URL-encoded, in
                        // the query string. The one-shot lists are cleared before sending, so a
                        // failed request drops those inputs instead of retrying them.
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + profile.WebApiIP + ":" + profile.WebApiPort.ToString() + "/webapi?json=" + Uri.EscapeDataString(JsonConvert.SerializeObject(apiComm)));
                        request.Method = "GET";
                        request.ContentLength = 0;
                        apiComm.buttons.Clear();
                        apiComm.triggers.Clear();
                        apiComm.scripts.Clear();
                        apiComm.setvars.Clear();
                        response = (HttpWebResponse)request.GetResponse();
                        if (response != null)
                        {
                            // The reply body is decoded as ASCII before being parsed as JSON.
                            Encoding enc = Encoding.ASCII;
                            using (StreamReader sr = new StreamReader(response.GetResponseStream(), enc))
                            {
                                CommObject receiveObject = JsonConvert.DeserializeObject<CommObject>(sr.ReadToEnd());
                                // A returned value is copied only onto the first registered
                                // variable with the same name; names that were never registered
                                // are ignored.
                                foreach (SimVar var in receiveObject.getvars)
                                {
                                    foreach (SimVar myVar in apiComm.getvars)
                                    {
                                        if (var.var.Equals(myVar.var))
                                        {
                                            myVar.value = var.value;
                                            break;
                                        }
                                    }
                                }
                                foreach (SimStringVar var in receiveObject.getstringvars)
                                {
                                    foreach (SimStringVar myVar in apiComm.getstringvars)
                                    {
                                        if (var.var.Equals(myVar.var))
                                        {
                                            myVar.value = var.value;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // A failure at any step, parsing included, is swallowed, and UpdatePanels
                        // below still runs with the previous values.
                        response.Close();
                    }
                    catch
                    {
                    }
                    if (response != null)
                    {
                        try
                        {
                            response.Close();
                        }
                        catch { }
                    }

                }
                // In web mode the outputs are refreshed right after each exchange, whether or not
                // it succeeded.
                UpdatePanels();
            }
        }

        /// <summary>
        /// For every output of every connected device, computes the current value and sends an
        /// output action only when it differs from the cached lastDblValue or lastStringValue, so
        /// unchanged outputs generate no traffic.
        /// </summary>
        void UpdatePanels()
        {
            foreach (ArduinoDeviceControl devControl in devicePanel.Children)
            {
                if (devControl.isConnected)
                {
                    foreach (ArduinoOutputConfig outConfig in devControl.myDevice.outputs)
                    {
                        // Any value above zero drives the pin high, so 0.3 gives High while 0 or
                        // -1 gives Low.
                        if (outConfig.type == OUTPUT_TYPE.DIGITAL)
                        {
                            double value = apiComm.GetValue(outConfig.outStringDef);
                            if (value != outConfig.lastDblValue)
                            {
                                outConfig.lastDblValue = value;
                                if (value > 0)
                                {
                                    devControl.myDevice.DoOutputAction(new ArduinoDigitalOutAction(outConfig.pin, ArduinoDriver.DigitalValue.High));
                                }
                                else
                                {
                                    devControl.myDevice.DoOutputAction(new ArduinoDigitalOutAction(outConfig.pin, ArduinoDriver.DigitalValue.Low));
                                }
                            }
                        }
                        else if (outConfig.type == OUTPUT_TYPE.LCD)
                        {
                            // The first pass over a definition only registers its variables, since
                            // their values are not known until the next exchange.
                            if (!checkedStrings.Contains(outConfig.outStringDef))
                            {
                                ParseVariables(outConfig.outStringDef);
                            }
                            else
                            {
                                // Each line of the definition is one LCD row; lines past
                                // outConfig.rows are ignored, and '\r' is removed so CRLF line
                                // endings work.
                                string[] strs = outConfig.outStringDef.Split('\n');
                                for (byte i = 0; i < outConfig.rows && i < strs.Length; i++)
                                {
                                    strs[i] = EvalDisplayString(strs[i].Replace("\r", ""));
                                    // The row cache is created on first use with one slot per row,
                                    // and a row is resent only when its text changes.
                                    if (outConfig.lastStringValue == null)
                                        outConfig.lastStringValue = new string[outConfig.rows];
                                    if (outConfig.lastStringValue[i] == null || !outConfig.lastStringValue[i].Equals(strs[i]))
                                    {
                                        outConfig.lastStringValue[i] = strs[i];
                                        string sVal = strs[i];
                                        // Every row is cut or padded to exactly the column count
                                        // so it overwrites the whole old row. With 16 columns,
                                        // "ALT 1234" is sent followed by eight spaces.
                                        if (sVal.Length > outConfig.columns)
                                        {
                                            sVal = sVal.Substring(0, outConfig.columns);
                                        }
                                        if (sVal.Length < outConfig.columns)
                                        {
                                            sVal = sVal.PadRight(outConfig.columns);
                                        }
                                        devControl.myDevice.DoOutputAction(new ArduinoLCDOutAction(i, sVal));
                                    }
                                }
                            }
                        }
                        else if (outConfig.type == OUTPUT_TYPE.LED)
                        {
                            // Same first-pass registration as for LCD outputs.
                            if (!checkedStrings.Contains(outConfig.outStringDef))
                            {
                                ParseVariables(outConfig.outStringDef);
                            }
                            else
                            {
                                if (outConfig.lastStringValue == null)
                                    outConfig.lastStringValue = new string[1];
                                string strVal = EvalDisplayString(outConfig.outStringDef);
                                if (outConfig.lastStringValue[0] == null || !outConfig.lastStringValue[0].Equals(strVal))
                                {
                                    outConfig.lastStringValue[0] = strVal;
                                    // decCountDef is the number of '.' characters in the
                                    // evaluated string and decCountVal the number of digits, the
                                    // string's length less its dots; the comparisons with
                                    // numDigits below use that digit count.
                                    int decCountDef = strVal.Split('.').Length - 1;
                                    int decCountVal = strVal.Length - decCountDef;
                                    // With numDigits 4, "123456" has six digits and is cut to
                                    // "1234"; "12.5" has one dot and three digits, so it is padded
                                    // to five characters as "12.5 ".
                                    if (decCountVal > outConfig.numDigits)
                                    {
                                        strVal = strVal.Substring(0, outConfig.numDigits);
                                    }
                                    if (decCountVal < outConfig.numDigits)
                                    {
                                        strVal = strVal.PadRight(outConfig.numDigits + (byte)decCountDef);
                                    }
                                    devControl.myDevice.DoOutputAction(new ArduinoLEDOutAction(outConfig.led7segIndex, strVal));
                                }
                            }
                        }
                        else if (outConfig.type == OUTPUT_TYPE.ANALOG)
                        {
                            // Uses the same change test as digital outputs, on the value returned
                            // by GetValue.
                            double value = apiComm.GetValue(outConfig.outStringDef);
                            if (value != outConfig.lastDblValue)
                            {
                                outConfig.lastDblValue = value;
                                // Convert.ToByte rounds; values outside 0 to 255 are held at the
                                // nearer end first, as it throws for them.
                                devControl.myDevice.DoOutputAction(new ArduinoAnalogOutAction(outConfig.pin, Convert.ToByte(Math.Clamp(value, 0, 255))));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread, not the UI thread. Each read is parsed as one complete JSON
        /// message, so a message that is split or merged across reads fails to parse and is
        /// dropped. The next read is posted even after a bad message, but not once the pipe is
        /// closed: by the add-on, when a read gives zero bytes, or by the window, when EndRead
        /// throws.
        /// </summary>
        void OnDataReceived(IAsyncResult ar)
        {
            int actuallyRead = 0;
            try
            {
                actuallyRead = readPipe.EndRead(ar);
            }
            catch { }
            if (actuallyRead == 0)
                return;
            // Only the bytes actually read are decoded, so stale bytes left in inBuffer from
            // earlier reads are not included.
            string data = Encoding.UTF8.GetString(inBuffer, 0, actuallyRead);
            try
            {
                CommObject receiveObject = JsonConvert.DeserializeObject<CommObject>(data);
                // Values are matched by name as in web mode; the UpdatePanels call queued below
                // sees them once it runs on the UI thread.
                foreach (SimVar var in receiveObject.getvars)
                {
                    foreach (SimVar myVar in apiComm.getvars)
                    {
                        if (var.var.Equals(myVar.var))
                        {
                            myVar.value = var.value;
                            break;
                        }
                    }
                }
                foreach (SimStringVar var in receiveObject.getstringvars)
                {
                    foreach (SimStringVar myVar in apiComm.getstringvars)
                    {
                        if (var.var.Equals(myVar.var))
                        {
                            myVar.value = var.value;
                            break;
                        }
                    }
                }
                // The device panel belongs to the UI thread, so the outputs are updated there.
                Dispatcher.BeginInvoke((Action)UpdatePanels);
            }
            catch { }
            readPipe.BeginRead(inBuffer, 0, inBuffer.Length, OnDataReceived, readPipe);
        }

        /// <summary>
        /// First replaces every registered variable name with its value (numbers in invariant
        /// culture) and every string variable name with its text. It then copies the text outside
        /// %...% blocks and replaces each block by a result chosen by its suffix: "!spec!" formats
        /// the number, "{if}" chooses a branch and "{case}" picks a labelled part. A block with
        /// none of these suffixes produces no output. An empty result returns the input unchanged,
        /// and any exception makes the result "ERR".
        /// </summary>
        string EvalDisplayString(string dispStr)
        {
            if (dispStr == null)
            {
                return "";
            }
            string retString = "";
            try
            {
                int dispStrIdx = 0;
                string evalStr = dispStr;
                foreach (SimVar var in apiComm.getvars)
                {
                    evalStr = evalStr.Replace(var.var, var.value.ToString(CultureInfo.InvariantCulture));
                }
                foreach (SimStringVar var in apiComm.getstringvars)
                {
                    evalStr = evalStr.Replace(var.var, var.value);
                }
                int evalStrIdx = evalStr.IndexOf("%");
                while (evalStrIdx >= 0)
                {
                    // Copies the literal text between the end of the previous block and this
                    // opening '%'.
                    if (evalStrIdx > dispStrIdx)
                    {
                        retString += evalStr.Substring(dispStrIdx, evalStrIdx - dispStrIdx);
                    }
                    int endPos = evalStr.IndexOf("%", evalStrIdx + 1);
                    // The closing '%' is taken only when it is followed by '!' or '{'; otherwise
                    // the scan moves to the next '%', so an expression such as "%a b % c%!3.1f!"
                    // can hold an inner '%' operator. A '%' at the very end of the string closes
                    // the expression.
                    if ((evalStr.Length > endPos + 1) && (evalStr[endPos + 1] != '!') && (evalStr[endPos + 1] != '{'))
                    {
                        endPos = evalStr.IndexOf("%", endPos + 1);
                    }
                    if (endPos > evalStrIdx)
                    {
                        string valToEval = evalStr.Substring(evalStrIdx + 1, endPos - evalStrIdx - 1);
                        // Expression text with variables already substituted, evaluated by the RPN
                        // parser into one number.
                        double newVal = rPars.Parse(valToEval);
                        string endStr = evalStr.Substring(endPos + 1);
                        // The format spec sits between two '!' signs; endPos is moved past the
                        // spec and both '!' signs.
                        if (endStr.StartsWith("!"))
                        {
                            int intPos = endStr.IndexOf("!", 1);
                            string intTotalString = endStr.Substring(1, intPos - 1);
                            endPos += intTotalString.Length + 2;
                            // With "f", a leading '+' adds a plus sign to positive values. A spec
                            // such as "05.2f" gives the format "{0,5:00000.00}", so 3.14159
                            // becomes "00003.14". A spec such as "5.1f" takes the other branch and
                            // gives "{0,5:###.0}", so 3.14 becomes "  3.1".
                            if (intTotalString.EndsWith("f"))
                            {
                                string intString = intTotalString.Substring(0, intTotalString.Length - 1);
                                if (intString.StartsWith("+"))
                                {
                                    if (newVal > 0)
                                        retString += "+";

                                    intString = intString.Substring(1);
                                }
                                if (intString.Length >= 2 && intString[0] == '0' && intString[1] != '.')
                                {
                                    intString = intString.Substring(1);
                                    string[] strs = intString.Split('.');
                                    if (strs.Length == 2)
                                    {
                                        string strFormat = "{0," + strs[0] + ":";
                                        for (int spID = 0; spID < int.Parse(strs[0]); spID++)
                                        {
                                            strFormat += "0";
                                        }

                                        strFormat += ".";
                                        for (int spID = 0; spID < int.Parse(strs[1]); spID++)
                                        {
                                            strFormat += "0";
                                        }

                                        strFormat += "}";
                                        retString += String.Format(numberFormat, strFormat, newVal);
                                    }
                                }
                                else
                                {
                                    // The '#' digits print no leading zero, so with "5.1f" the
                                    // value 0.5 appears as "   .5".
                                    if (intString[1] != '.')
                                        intString = intString.Substring(1);
                                    string[] strs = intString.Split('.');
                                    if (strs.Length == 2)
                                    {
                                        string strFormat = "{0," + strs[0] + ":###.";
                                        for (int spID = 0; spID < int.Parse(strs[1]); spID++)
                                        {
                                            strFormat += "0";
                                        }
                                        strFormat += "}";
                                        retString += String.Format(numberFormat, strFormat, newVal);
                                    }
                                }
                            }
                            // With "d", the number is rounded to an integer, an optional leading
                            // '+' marks positive values, and a leading '0' or space sets the pad
                            // character followed by the minimum width. With "03d", 7.6 becomes
                            // "008" and -5 becomes "-005". A spec whose width does not parse gets
                            // no padding.
                            if (intTotalString.EndsWith("d"))
                            {
                                string intString = intTotalString.Substring(0, intTotalString.Length - 1);
                                string leadStr = "";
                                int pFormat = 0;
                                try
                                {
                                    if (intString.StartsWith("+"))
                                    {
                                        if (newVal > 0)
                                            retString += "+";

                                        intString = intString.Substring(1);
                                    }
                                    if (intString.StartsWith("0"))
                                    {
                                        leadStr = "0";
                                        pFormat = int.Parse(intString.Substring(1));
                                    }
                                    else if (intString.StartsWith(" "))
                                    {
                                        leadStr = " ";
                                        pFormat = int.Parse(intString.Substring(1));
                                    }
                                }
                                catch { }
                                // Convert.ToInt32 rounds to the nearest integer and sends halves
                                // to the even neighbour, so 2.5 gives 2.
                                string tmpStr = Convert.ToInt32(newVal).ToString("D", numberFormat);
                                if (tmpStr.StartsWith("-"))
                                {
                                    retString += "-";
                                    tmpStr = tmpStr.Substring(1);
                                }
                                while (tmpStr.Length < pFormat)
                                {
                                    tmpStr = leadStr + tmpStr;
                                }
                                retString += tmpStr;
                            }
                        }
                        else if (endStr.StartsWith("{if}"))
                        {
                            ParsedIf pIf = ParseIf(endStr);
                            endPos += pIf.endPos + 5;
                            if (newVal == 1)
                            {
                                retString += EvalDisplayString(pIf.mainString);
                            }
                            else
                            {
                                retString += EvalDisplayString(pIf.elseString);
                            }
                        }

                        else if (endStr.StartsWith("{case}"))
                        {
                            ParsedIf pIf = ParseCase(endStr, Convert.ToInt32(newVal));
                            endPos += pIf.endPos + 5;
                            retString += EvalDisplayString(pIf.mainString);
                        }
                    }
                    // Scanning resumes after the consumed block and its suffix.
                    dispStrIdx = endPos + 1;
                    evalStrIdx = evalStr.IndexOf("%", endPos + 1);
                }
                if (dispStrIdx < evalStr.Length)
                {
                    retString += evalStr.Substring(dispStrIdx);
                }

                if (retString.Length == 0)
                    return dispStr;
            }
            catch
            {
                retString = "ERR";
            }
            return retString;
        }

        /// <summary>
        /// Expects the text to start with "{if}". A '{' followed by 'i' opens a level, "{en" closes
        /// one, and "{el" at depth 1 marks the else. For "{if}ON{else}OFF{end}" the main part is
        /// "ON", the else part "OFF" and endPos is 15, the index of "{end}". Without a matching end
        /// it returns null, and the caller then produces "ERR".
        /// </summary>
        private ParsedIf ParseIf(string ifstr)
        {
            ParsedIf pIf = new ParsedIf();
            int ifCounter = 0;
            int strLength = ifstr.Length;
            for (int i = 0; i < strLength; i++)
            {
                if (ifstr[i] == '{')
                {
                    if (i < strLength && ifstr[i + 1] == 'i')
                    {
                        ifCounter++;
                    }
                    if (i < strLength - 3 && ifstr[i + 1] == 'e' && ifstr[i + 2] == 'n')
                    {
                        ifCounter--;
                    }
                    if (i < strLength - 3 && ifstr[i + 1] == 'e' && ifstr[i + 2] == 'l')
                    {
                        if (ifCounter == 1)
                        {
                            pIf.mainString = ifstr.Substring(4, i - 4);
                            pIf.elsePos = i;
                        }
                    }
                    if (ifCounter == 0)
                    {
                        if (pIf.mainString == null)
                        {
                            pIf.mainString = ifstr.Substring(4, i - 4);
                        }
                        else
                        {
                            // The else part begins six characters after elsePos, the length of
                            // "{else}".
                            pIf.elseString = ifstr.Substring(pIf.elsePos + 6, i - pIf.elsePos - 6);
                        }
                        pIf.endPos = i;
                        return pIf;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks labels of the form "{:n}" and takes the text after the first label matching index,
        /// up to the next '{'. Only one character of a label is compared with the decimal index, so
        /// only indexes 0 to 9 can match. Nesting is not tracked: the first "{en" ends the search.
        /// For "{case}{:0}OFF{:1}ON{end}" with index 1, the result is "ON" with endPos 19.
        /// </summary>
        private ParsedIf ParseCase(string ifstr, int index)
        {
            ParsedIf pIf = new ParsedIf();
            string caseStr = index.ToString();
            int strLength = ifstr.Length;
            for (int i = 0; i < strLength; i++)
            {
                if (ifstr[i] == '{')
                {
                    if (pIf.mainString == null)
                    {
                        if (i < strLength && ifstr[i + 1] == ':')
                        {
                            string chkStr = ifstr[i + 2] + "";
                            if (ifstr[i + 3] != '}')
                                chkStr = ifstr[i + 3] + "";
                            if (chkStr.Equals(caseStr))
                            {
                                while (i < strLength && ifstr[i] != '}')
                                    i++;
                                i++;
                                pIf.mainString = "";
                                while (i < strLength && ifstr[i] != '{')
                                    pIf.mainString += ifstr[i++] + "";
                            }
                        }
                    }
                    if (i < strLength - 3 && ifstr[i + 1] == 'e' && ifstr[i + 2] == 'n')
                    {
                        pIf.endPos = i;
                        return pIf;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Registers every variable that the definition names under each known header and then
        /// records the string, even a null one, so UpdatePanels starts displaying it on the next
        /// pass.
        /// </summary>
        private void ParseVariables(string scriptStr)
        {
            if (scriptStr != null)
            {
                foreach (string varHeader in Definitions.varGetHeaders)
                {
                    AddGetVariable(scriptStr, varHeader);
                }
            }
            if (!checkedStrings.Contains(scriptStr))
                checkedStrings.Add(scriptStr);
        }

        /// <summary>
        /// Each occurrence of the header, up to and including the next ')', is added as a variable
        /// name; for "x H(a) y" with header H this adds "H(a)". If no ')' follows, Substring
        /// throws, and that occurrence and any after it are skipped.
        /// </summary>
        private void AddGetVariable(string scriptStr, string varHeader)
        {
            try
            {
                if (scriptStr != null)
                {
                    int pos = scriptStr.IndexOf(varHeader);
                    while (pos >= 0)
                    {
                        int endPos = scriptStr.IndexOf(")", pos);
                        string varStr = scriptStr.Substring(pos, endPos - pos + 1);
                        SimVar simVar = new SimVar();
                        simVar.var = varStr;
                        apiComm.AddVar(simVar);
                        pos = scriptStr.IndexOf(varHeader, endPos);
                    }
                }
            }
            catch { }
        }
    }
}
