using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Xml.Serialization;
using ArduinoToMelbetraAAOBridge.Settings;

namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// An Arduino board as the profile keeps it, and its serial link. Lines end in "\n"; the
    /// README gives their format both ways.
    /// </summary>
    public class Device
    {
        public string DeviceName;
        public string ComPort;
        public int Channel;
        public bool AutoConnect;
        public DEVICE_TYPE devtype;
        public List<ArduinoInputConfig> inputs = new List<ArduinoInputConfig>();
        public List<ArduinoOutputConfig> outputs = new List<ArduinoOutputConfig>();

        [XmlIgnore]
        public ArduinoDeviceControl myControl;
        /// <summary>
        /// Set in pipe mode, so that the device connects on startup whatever AutoConnect says.
        /// </summary>
        [XmlIgnore]
        public bool ForceConnect;

        SerialPort port;
        ConcurrentQueue<ArduinoInputAction> events;
        readonly object writeLock = new object();

        public bool IsConnected
        {
            get { return port != null && port.IsOpen; }
        }

        /// <summary>
        /// Copies what EditDevice sets, so that the control keeps this Device.
        /// </summary>
        public void Merge(Device other)
        {
            DeviceName = other.DeviceName;
            ComPort = other.ComPort;
            Channel = other.Channel;
            AutoConnect = other.AutoConnect;
            devtype = other.devtype;
            inputs = other.inputs;
            outputs = other.outputs;
        }

        /// <summary>
        /// Opens ComPort at 115200 baud and sends the set-up. The board's lines are then read on a
        /// thread of their own, and its inputs are queued in events. Throws when the port cannot be
        /// opened.
        /// </summary>
        public void Connect(ConcurrentQueue<ArduinoInputAction> events)
        {
            this.events = events;
            port = new SerialPort(ComPort, 115200);
            port.NewLine = "\n";
            port.ReadTimeout = 500;
            port.Open();
            SendSetup();
            Thread reader = new Thread(ReadLines);
            reader.IsBackground = true;
            reader.Start(port);
        }

        public void Disconnect()
        {
            if (port != null)
                port.Close();
        }

        public void DoOutputAction(ArduinoDigitalOutAction action)
        {
            Send("O," + (int)OUTPUT_TYPE.DIGITAL + "," + action.pin + "," + (int)action.value);
        }

        public void DoOutputAction(ArduinoAnalogOutAction action)
        {
            Send("O," + (int)OUTPUT_TYPE.ANALOG + "," + action.pin + "," + action.value);
        }

        public void DoOutputAction(ArduinoLCDOutAction action)
        {
            Send("O," + (int)OUTPUT_TYPE.LCD + "," + action.row + "," + action.text);
        }

        public void DoOutputAction(ArduinoLEDOutAction action)
        {
            Send("O," + (int)OUTPUT_TYPE.LED + "," + action.led7segIndex + "," + action.text);
        }

        /// <summary>
        /// The UI thread writes the outputs and the read thread of this device the set-up after an
        /// INITIALIZE, so each line is written whole under the lock.
        /// </summary>
        void Send(string line)
        {
            lock (writeLock)
            {
                port.WriteLine(line);
            }
        }

        /// <summary>
        /// Tells the board its inputs and displays, with the LED displays numbered in list order
        /// from 0, and forgets the values last sent, so that UpdatePanels sends every output afresh.
        /// </summary>
        void SendSetup()
        {
            foreach (ArduinoInputConfig input in inputs)
            {
                string line = "I," + (int)input.type + "," + input.pin;
                if (input.type == REQUEST_TYPE.DIGITAL)
                    line += "," + (int)input.PinMode;
                else if (input.type == REQUEST_TYPE.ENCODER)
                    line += "," + input.pinB + "," + input.stepType;
                Send(line);
            }
            byte ledIndex = 0;
            foreach (ArduinoOutputConfig output in outputs)
            {
                output.lastDblValue = double.NaN;
                output.lastStringValue = null;
                if (output.type == OUTPUT_TYPE.LCD)
                {
                    Send("D," + (int)DISPLAY_TYPE.LCD + "," + output.columns + "," + output.rows);
                }
                else if (output.type == OUTPUT_TYPE.LED)
                {
                    output.led7segIndex = ledIndex++;
                    Send("D," + (int)DISPLAY_TYPE.LED + "," + output.led7segIndex + "," + output.dataPin + "," + output.clkPin
                        + "," + output.csPin + "," + output.numDigits + "," + output.brightness);
                }
            }
        }

        /// <summary>
        /// Runs until the port is closed or lost. A line that does not parse is logged and skipped.
        /// </summary>
        void ReadLines(object state)
        {
            SerialPort myPort = (SerialPort)state;
            while (myPort.IsOpen)
            {
                string line;
                try
                {
                    line = myPort.ReadLine().TrimEnd('\r');
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch
                {
                    return;
                }
                try
                {
                    HandleLine(line);
                }
                catch (Exception ex)
                {
                    Definitions.Instance.logIt(DeviceName + ": cannot handle \"" + line + "\": " + ex.Message);
                }
            }
        }

        void HandleLine(string line)
        {
            string[] parts = line.Split(new char[] { ',' }, 2);
            ARDUINO_ACTION action = (ARDUINO_ACTION)int.Parse(parts[0]);
            if (action == ARDUINO_ACTION.GENERIC)
            {
                string[] values = parts[1].Split(',');
                InputChanged(byte.Parse(values[0]), int.Parse(values[1]));
            }
            else if (action == ARDUINO_ACTION.INITIALIZE)
            {
                // The board has restarted and lost its set-up.
                SendSetup();
            }
            else if (action == ARDUINO_ACTION.FAILED)
            {
                Definitions.Instance.logIt(DeviceName + ": " + parts[1]);
            }
        }

        /// <summary>
        /// Queues what the input on pin sends; a pin with no input is ignored. An encoder reports
        /// +1 for a right turn and -1 for a left turn on its first pin, and a turn that sends a
        /// button presses and releases it.
        /// </summary>
        void InputChanged(byte pin, int value)
        {
            foreach (ArduinoInputConfig input in inputs)
            {
                if (input.pin != pin)
                    continue;
                if (input.type == REQUEST_TYPE.ENCODER)
                {
                    string script = value > 0 ? input.SendScript : input.SendScriptB;
                    int button = value > 0 ? input.SendButtonId : input.SendButtonIdB;
                    if (script != null)
                    {
                        Enqueue(button, script, value);
                    }
                    else
                    {
                        Enqueue(button, null, 1);
                        Enqueue(button, null, 0);
                    }
                }
                else
                {
                    if (input.type == REQUEST_TYPE.DIGITAL && input.reversed)
                        value = 1 - value;
                    Enqueue(input.SendButtonId, input.SendScript, value);
                }
                return;
            }
        }

        void Enqueue(int button, string script, int value)
        {
            ArduinoInputAction action = new ArduinoInputAction();
            action.channel = Channel;
            action.button = button;
            action.value = value;
            action.script = script;
            events.Enqueue(action);
        }
    }
}
