/*
 * Tests the profile kept by the Definitions singleton. It covers a write and read round trip of a
 * Device with each input and output kind, the rotation of backup files on each write, and a write
 * that fails without losing the settings. The constructor points configPath and configFile at a
 * fresh temp directory, so each test writes there, and Dispose removes it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using ArduinoDriver.SerialProtocol;
using ArduinoToMelbetraAAOBridge;
using ArduinoToMelbetraAAOBridge.Settings;
using Xunit;

public class ProfileTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "bridge-profile-" + Guid.NewGuid().ToString("N"));
    readonly Definitions profile = Definitions.Instance;

    public ProfileTests()
    {
        Directory.CreateDirectory(dir);
        profile.configPath = dir;
        profile.configFile = Path.Combine(dir, "MelbetraArduinoBridgeProfile.xml");
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    [Fact]
    public void WriteThenReadBringsBackEveryDeviceFieldButTheRunTimeOnes()
    {
        // ForceConnect and the run-time output fields get values other than their defaults, so the
        // round trip can show they are not written.
        Device dev = new Device { DeviceName = "Overhead", ComPort = "COM7", Channel = 3, AutoConnect = true, devtype = DEVICE_TYPE.ARDUINO_NANO, ForceConnect = true };
        dev.inputs.Add(new ArduinoInputConfig { type = REQUEST_TYPE.DIGITAL, pin = 4, PinMode = PinMode.InputPullup, reversed = true, SendButtonId = 7 });
        dev.inputs.Add(new ArduinoInputConfig { type = REQUEST_TYPE.ANALOG, pin = 14, SendScript = "arduinoval (>L:KNOB)" });
        dev.inputs.Add(new ArduinoInputConfig { type = REQUEST_TYPE.ENCODER, pin = 2, pinB = 3, stepType = 2, SendButtonId = 10, SendScriptB = "1 (>K:HDG_DEC)" });
        dev.outputs.Add(new ArduinoOutputConfig { type = OUTPUT_TYPE.DIGITAL, pin = 13, outStringDef = "(A:LIGHT BEACON, Bool)", lastDblValue = 1 });
        dev.outputs.Add(new ArduinoOutputConfig { type = OUTPUT_TYPE.ANALOG, pin = 5, outStringDef = "(L:DIMMER, Number)" });
        dev.outputs.Add(new ArduinoOutputConfig { type = OUTPUT_TYPE.LCD, columns = 20, rows = 4, outStringDef = "HDG %(A:HEADING, Degrees)%!03d!", lastStringValue = new[] { "x" } });
        dev.outputs.Add(new ArduinoOutputConfig { type = OUTPUT_TYPE.LED, dataPin = 8, clkPin = 9, csPin = 10, numDigits = 6, brightness = 12, outStringDef = "%(A:ALT, Feet)%!05d!", led7segIndex = 1 });
        profile.ArduinoDevices.Clear();
        profile.ArduinoDevices.Add(dev);

        profile.WriteXML();
        string xml = File.ReadAllText(profile.configFile);
        // ReadXML replaces the device list with new objects, hence the NotSame check below.
        profile.ReadXML();

        Device read = Assert.Single(profile.ArduinoDevices);
        Assert.NotSame(dev, read);
        // ForceConnect comes back false although it was true when written.
        Assert.Equal(("Overhead", "COM7", 3, true, DEVICE_TYPE.ARDUINO_NANO, false), (read.DeviceName, read.ComPort, read.Channel, read.AutoConnect, read.devtype, read.ForceConnect));
        Assert.Equal(dev.inputs.Count, read.inputs.Count);
        for (int i = 0; i < dev.inputs.Count; i++)
            AssertSameFields(dev.inputs[i], read.inputs[i]);
        Assert.Equal(dev.outputs.Count, read.outputs.Count);
        for (int i = 0; i < dev.outputs.Count; i++)
            AssertSameFields(dev.outputs[i], read.outputs[i]);
        // The XML text itself must not name any run-time field.
        foreach (string runTime in new[] { "lastDblValue", "lastStringValue", "led7segIndex", "ForceConnect", "myControl" })
            Assert.DoesNotContain(runTime, xml);
    }

    /// <summary>
    /// Kept fields must come back equal, and [XmlIgnore] ones must come back as a new object has them.
    /// </summary>
    static void AssertSameFields<T>(T written, T read) where T : new()
    {
        // For an ignored field the expected value is that of a new object; lastDblValue, for
        // example, reads back as 0 and not as the NaN that SendSetup sets.
        T fresh = new T();
        foreach (FieldInfo field in typeof(T).GetFields())
        {
            object expected = field.IsDefined(typeof(XmlIgnoreAttribute)) ? field.GetValue(fresh) : field.GetValue(written);
            Assert.Equal(expected, field.GetValue(read));
        }
    }

    [Fact]
    public void WriteKeepsTheLastThreeProfilesAndDropsTheOldest()
    {
        // Traced: after writes with ports 1 to 5, the main file holds 5 and the _1, _2 and _3
        // files hold 4, 3 and 2. The profile with port 1 has been dropped, so no _4 file exists.
        for (int port = 1; port <= 5; port++)
        {
            profile.WebApiPort = port;
            profile.WriteXML();
        }

        Assert.Contains("<webApiPort>5<", File.ReadAllText(profile.configFile));
        for (int i = 1; i <= 3; i++)
            Assert.Contains("<webApiPort>" + (5 - i) + "<", File.ReadAllText(Path.Combine(dir, "MelbetraArduinoBridgeProfile_" + i + ".xml")));
        Assert.False(File.Exists(Path.Combine(dir, "MelbetraArduinoBridgeProfile_4.xml")));
    }

    [Fact]
    public void AFailedWriteKeepsTheSettingsInMemory()
    {
        profile.WebApiPort = 1234;
        // The parent directory does not exist, so the file cannot be created; WriteXML must not
        // throw for the asserts below to run.
        profile.configFile = Path.Combine(dir, "missing", "MelbetraArduinoBridgeProfile.xml");

        profile.WriteXML();

        Assert.False(File.Exists(profile.configFile));
        Assert.Equal(1234, profile.WebApiPort);
        Assert.NotNull(profile.WebApiIP);
    }
}
