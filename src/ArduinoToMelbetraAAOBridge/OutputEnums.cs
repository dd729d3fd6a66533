/*
 * Output, display and input-request kinds; the manage windows switch on REQUEST_TYPE and
 * OUTPUT_TYPE.
 */
namespace ArduinoToMelbetraAAOBridge {
    public enum OUTPUT_TYPE {
        DIGITAL, ANALOG, LCD, LED
    }

    public enum LCD_TYPE {
        LCD, LED_7_SEG
    }

    public enum REQUEST_TYPE {
        DIGITAL, ANALOG, KEYPRESS, ENCODER
    }

    public enum DISPLAY_TYPE {
        LCD = 0x01, LED = 0x02
    }
}
