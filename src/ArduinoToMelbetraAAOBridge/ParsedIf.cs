namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// Result of MainWindow.ParseIf and ParseCase: the selected text, the else text, and where the
    /// "{else}" and "{end}" markers stand in the scanned string.
    /// </summary>
    public class ParsedIf
    {
        public string mainString;
        public string elseString;
        public int elsePos;
        public int endPos;
    }
}
