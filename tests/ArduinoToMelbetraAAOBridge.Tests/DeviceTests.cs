/*
 * Tests Device against a fake board on a pseudo-terminal pair: the set-up lines written on connect
 * and again after the board reports INITIALIZE, how board lines become queued input actions, the
 * line each output action writes, and the failure on a missing port. xUnit builds a new
 * DeviceTests for each test, so each test gets its own socat pair and a fresh Device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using ArduinoDriver;
using ArduinoDriver.SerialProtocol;
using ArduinoToMelbetraAAOBridge;
using Xunit;

/// <summary>
/// Plays the Arduino: a socat pty pair whose end "a" the Device opens and whose end "b" the test
/// reads and writes.
/// </summary>
sealed class FakeArduino : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "bridge-serial-" + Guid.NewGuid().ToString("N"));
    readonly Process socat;
    readonly SerialPort port;
    public readonly string DevicePort;

    public FakeArduino()
    {
        Directory.CreateDirectory(dir);
        DevicePort = Path.Combine(dir, "a");
        string boardPort = Path.Combine(dir, "b");
        socat = Process.Start("socat", "pty,raw,echo=0,link=" + DevicePort + " pty,raw,echo=0,link=" + boardPort);
        // Waits at most 100 × 50 ms = 5 s for both links to appear before opening end "b".
        for (int i = 0; i < 100 && !(File.Exists(DevicePort) && File.Exists(boardPort)); i++)
            Thread.Sleep(50);
        // A 5 s read timeout makes ReadLine throw rather than hang when the Device writes nothing.
        port = new SerialPort(boardPort, 115200) { NewLine = "\n", ReadTimeout = 5000 };
        port.Open();
    }

    public string ReadLine() => port.ReadLine();

    public void Send(string line) => port.WriteLine(line);

    public void Dispose()
    {
        port.Close();
        socat.Kill();
        socat.WaitForExit();
        Directory.Delete(dir, true);
    }
}

public class DeviceTests : IDisposable
{
    readonly FakeArduino board = new FakeArduino();
    readonly ConcurrentQueue<ArduinoInputAction> events = new ConcurrentQueue<ArduinoInputAction>();
    readonly Device dev;

    public DeviceTests()
    {
        dev = new Device { DeviceName = "Panel", ComPort = board.DevicePort, Channel = 4 };
        dev.inputs.Add(new ArduinoInputConfig { type = REQUEST_TYPE.DIGITAL, pin = 4, PinMode = PinMode.InputPullup, SendButtonId = 7 });
        dev.inputs.Add(new ArduinoInputConfig { type = REQUEST_TYPE.DIGITAL, pin = 5, PinMode = PinMode.Input, reversed = true, SendButtonId = 8 });
        dev.inputs.Add(new ArduinoInputConfig { type = REQUEST_TYPE.ANALOG, pin = 14, SendScript = "arduinoval (>L:KNOB)" });
        dev.inputs.Add(new ArduinoInputConfig { type = REQUEST_TYPE.ENCODER, pin = 2, pinB = 3, stepType = 1, SendButtonId = 10, SendScriptB = "1 (>K:HDG_DEC)" });
        // lastDblValue and lastStringValue are set here only so that AssertSetUp can see SendSetup
        // reset them.
        dev.outputs.Add(new ArduinoOutputConfig { type = OUTPUT_TYPE.DIGITAL, pin = 13, lastDblValue = 1 });
        dev.outputs.Add(new ArduinoOutputConfig { type = OUTPUT_TYPE.LED, dataPin = 8, clkPin = 9, csPin = 10, numDigits = 6, brightness = 12 });
        dev.outputs.Add(new ArduinoOutputConfig { type = OUTPUT_TYPE.LCD, columns = 20, rows = 4, lastStringValue = new[] { "old" } });
        dev.outputs.Add(new ArduinoOutputConfig { type = OUTPUT_TYPE.LED, dataPin = 11, clkPin = 12, csPin = 7, numDigits = 8, brightness = 3 });
    }

    public void Dispose()
    {
        dev.Disconnect();
        board.Dispose();
    }

    /// <summary>
    /// Four input lines come first. Display lines follow only for the LED and LCD outputs, because
    /// the digital output on pin 13 sends none. The LED on pins 8/9/10 gets index 0 and the one on
    /// 11/12/7 gets index 1, and the LCD between them takes no index.
    /// </summary>
    static readonly string[] setUp = { "I,0,4,1", "I,0,5,0", "I,1,14", "I,3,2,3,1", "D,2,0,8,9,10,6,12", "D,1,20,4", "D,2,1,11,12,7,8,3" };

    void AssertSetUp()
    {
        foreach (string line in setUp)
            Assert.Equal(line, board.ReadLine());
        Assert.All(dev.outputs, o => Assert.True(double.IsNaN(o.lastDblValue) && o.lastStringValue == null));
        Assert.Equal(new byte[] { 0, 1 }, new[] { dev.outputs[1].led7segIndex, dev.outputs[3].led7segIndex });
    }

    [Fact]
    public void ConnectSendsTheSetUpWithTheLedsNumberedInOrder()
    {
        dev.Connect(events);

        Assert.True(dev.IsConnected);
        AssertSetUp();
    }

    [Fact]
    public void InitializeFromTheBoardBringsTheSetUpAgain()
    {
        dev.Connect(events);
        foreach (string line in setUp)
            board.ReadLine();
        // Changing a remembered value after the first set-up lets the second AssertSetUp prove
        // that the INITIALIZE line reset it again.
        dev.outputs[0].lastDblValue = 1;

        // "1" is the INITIALIZE code; a line with no comma is enough, as HandleLine reads no
        // second field for it.
        board.Send("1");

        AssertSetUp();
    }

    [Fact]
    public void InputsBecomeActionsAndAPinWithNoInputGivesNone()
    {
        dev.Connect(events);
        // Traced: pin 9 has no input and yields nothing, and pin 4 gives button 7 with value 1.
        // Pin 5 is reversed, so 1 becomes 0. The trailing "\r" on the analog line is trimmed
        // before parsing. The encoder's right turn has no script, so it presses and releases
        // button 10. Its left turn sends SendScriptB with button 0 and value -1.
        foreach (string line in new[] { "0,9,1", "0,4,1", "0,5,1", "0,14,512\r", "0,2,1", "0,2,-1" })
            board.Send(line);

        List<ArduinoInputAction> actions = new List<ArduinoInputAction>();
        Stopwatch watch = Stopwatch.StartNew();
        // Polls for up to 5 s, since the actions arrive from the Device's reader thread.
        while (actions.Count < 6 && watch.ElapsedMilliseconds < 5000)
        {
            if (events.TryDequeue(out ArduinoInputAction action))
                actions.Add(action);
            else
                Thread.Sleep(10);
        }

        Assert.Equal(new[] { "4 7 1 ", "4 8 0 ", "4 0 512 arduinoval (>L:KNOB)", "4 10 1 ", "4 10 0 ", "4 0 -1 1 (>K:HDG_DEC)" },
            actions.ConvertAll(a => a.channel + " " + a.button + " " + a.value + " " + a.script));
        Assert.True(events.IsEmpty);
    }

    [Fact]
    public void EachOutputActionWritesItsLine()
    {
        dev.Connect(events);
        foreach (string line in setUp)
            board.ReadLine();

        dev.DoOutputAction(new ArduinoDigitalOutAction(13, DigitalValue.High));
        dev.DoOutputAction(new ArduinoAnalogOutAction(6, 200));
        // Commas inside LCD text are written as they are.
        dev.DoOutputAction(new ArduinoLCDOutAction(1, "HDG 270, ALT 5000"));
        dev.DoOutputAction(new ArduinoLEDOutAction(1, "12.5   "));

        Assert.Equal("O,0,13,1", board.ReadLine());
        Assert.Equal("O,1,6,200", board.ReadLine());
        Assert.Equal("O,2,1,HDG 270, ALT 5000", board.ReadLine());
        Assert.Equal("O,3,1,12.5   ", board.ReadLine());
    }

    [Fact]
    public void ConnectingToAPortThatDoesNotExistThrows()
    {
        Device missing = new Device { ComPort = board.DevicePort + "-missing" };

        Assert.ThrowsAny<Exception>(() => missing.Connect(events));
        Assert.False(missing.IsConnected);
    }
}
