/*
 * Drives one USB2ANY adapter from the console through P/Invoke declarations of the native USB2ANY
 * library. Main opens the first controller found, runs an LED blink sequence, makes one SPI
 * write-and-read exchange and then closes the device. The static handle is the shared state that
 * ties these steps together. OpenUSB2ANY sets it, BlinkLED and TestSPI pass it as is to each
 * native call, and CloseUSB2ANY releases it and sets it back to 0. Native calls report errors as
 * negative numbers, which are printed along with the text from u2aGetStatusText.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace USB2ANY_VB_Example
{
    /// <summary>
    /// StandardModule marks this sealed class as a Visual Basic module, so all of its members are
    /// static and are reached without an instance.
    /// </summary>
    [StandardModule()]
    internal sealed class Module1
    {
        /// <summary>
        /// LED_OFF, LED_ON and LED_TOGGLE are passed as the second argument of u2aLED_WriteControl,
        /// and BlinkLED cycles through them.
        /// </summary>
        public const int LED_OFF = 0;
        public const int LED_ON = 1;
        public const int LED_TOGGLE = 2;
        /// <summary>
        /// These speed codes are not in order of rate: 0 is 100 kHz, 1 is 400 kHz and 2 is 10 kHz.
        /// By name they match the Speed parameter of u2aI2C_Control.
        /// </summary>
        public const int I2C_100kHz = 0;
        public const int I2C_400kHz = 1;
        public const int I2C_10kHz = 2;
        /// <summary>
        /// By name these address-width codes match the AddressLength parameter of u2aI2C_Control.
        /// </summary>
        public const int I2C_7Bits = 0;
        public const int I2C_10Bits = 1;
        /// <summary>
        /// By name these codes match the PullUps parameter of u2aI2C_Control.
        /// </summary>
        public const int I2C_PullUps_OFF = 0;
        public const int I2C_PullUps_ON = 1;

        /// <summary>
        /// 0 means no device is open, and a positive value is an open handle from u2aOpen. A
        /// negative value is the error code that u2aOpen returned. OpenUSB2ANY tries only when the
        /// value is 0, and CloseUSB2ANY acts only when it is positive, so a failed open leaves both
        /// methods doing nothing.
        /// </summary>
        static int handle = 0;
        /// <summary>
        /// This holds the serial number that u2aGetSerialNumber writes into a 16-character buffer.
        /// The same string is then handed to u2aOpen and printed on open and on close.
        /// </summary>
        static String szSerialNumber;
        static short[] controllers = new short[5];

        [DllImport("USB2ANY", EntryPoint = "_u2aFindControllers@0", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aFindControllers();

        /// <summary>
        /// VBByRefStr passes the string as a writable ANSI buffer and copies any changes back into
        /// the managed String. The caller must therefore size the string beforehand, and
        /// OpenUSB2ANY fills it with 16 spaces.
        /// </summary>
        [DllImport("USB2ANY", EntryPoint = "_u2aGetSerialNumber@8", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aGetSerialNumber(int index, [MarshalAs(UnmanagedType.VBByRefStr)] ref String SerialNumber);

        /// <summary>
        /// OpenUSB2ANY treats the return value as either the device handle when positive or an
        /// error code when negative.
        /// </summary>
        [DllImport("USB2ANY", EntryPoint = "_u2aOpen@4", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aOpen([MarshalAs(UnmanagedType.VBByRefStr)] ref String SerialNumber);

        /// <summary>
        /// The status text comes back as the return value, and the buffer and its size are passed
        /// alongside. The returned text is the library's own, so it comes back as a pointer that
        /// callers read with Marshal.PtrToStringAnsi and that is never freed.
        /// </summary>
        [DllImport("USB2ANY", EntryPoint = "_u2aGetStatusText@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr u2aGetStatusText(int code, [MarshalAs(UnmanagedType.VBByRefStr)] ref String buffer, int bufsize);

        [DllImport("USB2ANY", EntryPoint = "_u2aSetReceiveTimeout@4", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aSetReceiveTimeout(int milliseconds);

        [DllImport("USB2ANY", EntryPoint = "_u2aClose@4", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aClose(int handle);

        /// <summary>
        /// As with the other VBByRefStr parameters, the string has to be sized beforehand, and
        /// dwBufferSize gives the native side its size.
        /// </summary>
        [DllImport("USB2ANY", EntryPoint = "_u2aReadResponse@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aReadResponse(int handle, [MarshalAs(UnmanagedType.VBByRefStr)] ref String pBuffer, int dwBufferSize);

        [DllImport("USB2ANY", EntryPoint = "_u2aI2C_Control@16", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aI2C_Control(int handle, int Speed, int AddressLength, int PullUps);

        [DllImport("USB2ANY", EntryPoint = "_u2aI2C_RegisterRead@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aI2C_RegisterRead(int handle, int I2C_Address, int RegisterAddress);

        [DllImport("USB2ANY", EntryPoint = "_u2aI2C_RegisterWrite@16", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aI2C_RegisterWrite(int handle, int I2C_Address, int RegisterAddress, int Value);

        /// <summary>
        /// Data is passed as a ref to the first byte of the block, as for u2aSPI_WriteAndRead, so
        /// the native side gets the address of the bytes themselves.
        /// </summary>
        [DllImport("USB2ANY", EntryPoint = "_u2aI2C_MultiRegisterRead@20", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aI2C_MultiRegisterRead(int handle, int I2C_Address, int StartingRegisterAddress, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aI2C_MultiRegisterWrite@20", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aI2C_MultiRegisterWrite(int handle, int I2C_Address, int StartingRegisterAddress, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aI2C_InternalRead@24", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aI2C_InternalRead(int handle, int I2C_Slave_Address, int InternalAddress, int nIntBytes, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aI2C_InternalWrite@24", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aI2C_InternalWrite(int handle, int I2C_Slave_Address, int InternalAddress, int nIntBytes, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aI2C_RawRead@16", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aI2C_RawRead(int handle, int I2C_Address, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aI2C_RawWrite@16", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aI2C_RawWrite(int handle, int I2C_Address, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aSPI_Control@36", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aSPI_Control(int handle, int _SPI_ClockPhase, int _SPI_ClockPolarity, int _SPI_BitDirection, int _SPI_CharacterLength, int _SPI_LatchType, int _SPI_LatchPolarity, int _DividerHigh, int _DividerLow);

        /// <summary>
        /// Data carries the bytes to send and also receives the reply in the same array. TestSPI
        /// relies on this: it prints data after the call, and the return value is a byte count or a
        /// negative error.
        /// </summary>
        [DllImport("USB2ANY", EntryPoint = "_u2aSPI_WriteAndRead@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aSPI_WriteAndRead(int handle, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aADC_Control@24", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aADC_Control(int handle, int ADC0, int ADC1, int ADC2, int ADC3, int VREF);

        [DllImport("USB2ANY", EntryPoint = "_u2aADC_ConvertAndRead@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aADC_ConvertAndRead(int handle, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aDACs_Write@16", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aDACs_Write(int handle, int _DACs_WhichDAC, int _DACs_OperatingMode, int _Value);

        [DllImport("USB2ANY", EntryPoint = "_u2aPWM_Control@32", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aPWM_Control(int handle, int _ModeControl, int _PWM_WhichPWM, int _InputDivider, int _CompareRegister0, int _OutputMode1, int _CompareRegister1, int _InputDividerEX);

        [DllImport("USB2ANY", EntryPoint = "_u2aUART_Control@24", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aUART_Control(int handle, int _UART_BaudRate, int _UART_Parity, int _UART_BitDirection, int _UART_CharacterLength, int _UART_StopBits);

        [DllImport("USB2ANY", EntryPoint = "_u2aUART_Write@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aUART_Write(int handle, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aUART_Read@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aUART_Read(int handle, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aGPIO_WriteControl@56", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aGPIO_WriteControl(int handle, int GPIO0, int GPIO1, int GPIO2, int GPIO3, int GPIO4, int GPIO5, int GPIO6, int GPIO7, int GPIO8, int GPIO9, int GPIO10, int GPIO11, int GPIO12);

        [DllImport("USB2ANY", EntryPoint = "_u2aGPIO_WriteState@56", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aGPIO_WriteState(int handle, int GPIO0, int GPIO1, int GPIO2, int GPIO3, int GPIO4, int GPIO5, int GPIO6, int GPIO7, int GPIO8, int GPIO9, int GPIO10, int GPIO11, int GPIO12);

        [DllImport("USB2ANY", EntryPoint = "_u2aGPIO_ReadState@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aGPIO_ReadState(int handle, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aGPIO_SetPort@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aGPIO_SetPort(int handle, int GPIO_Port, int mode);

        [DllImport("USB2ANY", EntryPoint = "_u2aGPIO_WritePort@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aGPIO_WritePort(int handle, int GPIO_Port, int state);

        [DllImport("USB2ANY", EntryPoint = "_u2aGPIO_ReadPort@8", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aGPIO_ReadPort(int handle, int GPIO_Port);

        [DllImport("USB2ANY", EntryPoint = "_u2aMSP430_ByteRead@8", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aMSP430_ByteRead(int handle, int Address);

        [DllImport("USB2ANY", EntryPoint = "_u2aMSP430_ByteWrite@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aMSP430_ByteWrite(int handle, int Address, int Value);

        [DllImport("USB2ANY", EntryPoint = "_u2aMSP430_WordRead@8", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aMSP430_WordRead(int handle, int Address);

        [DllImport("USB2ANY", EntryPoint = "_u2aMSP430_WordWrite@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aMSP430_WordWrite(int handle, int Address, int Value);

        [DllImport("USB2ANY", EntryPoint = "_u2aMSP430_MemoryRead@16", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aMSP430_MemoryRead(int handle, int Address, int nBytes, ref byte Data);

        [DllImport("USB2ANY", EntryPoint = "_u2aMSP430_MemoryWrite@16", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aMSP430_MemoryWrite(int handle, int Address, int nBytes, ref byte Data);

        /// <summary>
        /// szVersion is a VBByRefStr buffer that the caller sizes, with bufsize giving its length,
        /// in the same way as u2aReadResponse.
        /// </summary>
        [DllImport("USB2ANY", EntryPoint = "_u2aFirmwareVersion_Read@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aFirmwareVersion_Read(int handle, [MarshalAs(UnmanagedType.VBByRefStr)] ref String szVersion, int bufsize);

        [DllImport("USB2ANY", EntryPoint = "_u2aPower_WriteControl@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aPower_WriteControl(int handle, int _Power_3V3, int _Power_5V0);

        [DllImport("USB2ANY", EntryPoint = "_u2aPower_ReadStatus@4", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aPower_ReadStatus(int handle);

        [DllImport("USB2ANY", EntryPoint = "_u2aLED_WriteControl@8", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aLED_WriteControl(int handle, int _LED);

        [DllImport("USB2ANY", EntryPoint = "_u2aClock_Control@12", ExactSpelling = true, CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int u2aClock_Control(int handle, int _ClockDivider1, int _ClockDivider2);

        /// <summary>
        /// Opens only the first controller, at index 0, even when several are found. The steps are
        /// to count the devices, read the serial number at index 0 and open by that serial number.
        /// Each failure is printed, and the handle holds the outcome.
        /// </summary>
        public static void OpenUSB2ANY()
        {
            // Once the handle is non-zero, repeat calls do nothing. This holds after a successful
            // open and also after a failed open that left a negative handle.
            if (handle == 0)
            {
                // The return value is the number of attached controllers. When it is 0, nothing
                // else is tried and the handle stays 0.
                int result = u2aFindControllers();

                System.Console.WriteLine("Found " + Conversions.ToString(result) + " USB2ANY controller(s).");

                if (result != 0)
                {
                    // The string must already have room for the native code to write into, because
                    // VBByRefStr copies the buffer back. Any padding the library leaves unused
                    // stays in the string and is printed later.
                    szSerialNumber = Strings.Space(16);

                    result = u2aGetSerialNumber(0, ref szSerialNumber);

                    String buffer;

                    // A negative result is an error code. The else branch is skipped, so the
                    // handle stays 0 and neither message below is printed.
                    if (result < 0)
                    {
                        // This assignment gives the ref argument a value. The printed text comes
                        // from the pointer that u2aGetStatusText returns.
                        buffer = "0";
                        System.Console.WriteLine("Could not get serial number - Error " + Conversions.ToString(result) + ": " + Marshal.PtrToStringAnsi(u2aGetStatusText(result, ref buffer, 0)));
                    }
                    else
                    {
                        // u2aOpen gets the same buffer that u2aGetSerialNumber filled, so the
                        // device is opened by the serial number read at index 0.
                        handle = u2aOpen(ref szSerialNumber);
                    }

                    // A negative handle is the error code from u2aOpen and is passed to
                    // u2aGetStatusText to get its text. A handle still 0 after a failed serial
                    // number lookup means nothing was opened.
                    if (handle < 0)
                    {
                        buffer = "0";
                        System.Console.WriteLine("Open failed - Error " + Conversions.ToString(handle) + ": " + Marshal.PtrToStringAnsi(u2aGetStatusText(handle, ref buffer, 0)));
                    }
                    else if (handle > 0)
                    {
                        System.Console.WriteLine("Opened USB2ANY S/N " + szSerialNumber + " successfully!");
                    }
                }
            }
        }

        /// <summary>
        /// The close message is printed whatever u2aClose returns. Resetting the handle to 0 lets a
        /// later OpenUSB2ANY call open a device again.
        /// </summary>
        public static void CloseUSB2ANY()
        {
            if (handle > 0)
            {
                int result;
                result = u2aClose(handle);
                System.Console.WriteLine("Closed USB2ANY S/N " + szSerialNumber);
                handle = 0;
            }
        }

        /// <summary>
        /// The do-while loop runs with i from 0 through 10, which is 11 passes. Each pass makes
        /// four LED writes, each followed by a 100 ms sleep: off, on, then LED_TOGGLE twice. One
        /// pass takes about 400 ms, so the whole sequence takes about 4.4 s plus call time.
        /// </summary>
        public static void BlinkLED()
        {
            long i = 0;

            do
            {
                u2aLED_WriteControl(handle, LED_OFF);
                Thread.Sleep(100);
                u2aLED_WriteControl(handle, LED_ON);
                Thread.Sleep(100);
                u2aLED_WriteControl(handle, LED_TOGGLE);
                Thread.Sleep(100);
                u2aLED_WriteControl(handle, LED_TOGGLE);
                Thread.Sleep(100);
                i = i + 1;
            }
            while (i <= 10);
        }

        public static void TestSPI()
        {
            // The array has 11 elements. The fill loop uses indices 0 to 9, and 10 bytes are sent,
            // so received bytes land in the same positions.
            byte[] data = new byte[11];
            int length = 0;

            // Arguments follow the parameter order of u2aSPI_Control: clock phase 1, clock
            // polarity 0, bit direction 1, character length 0, latch type 0, latch polarity 1,
            // divider high 0 and divider low 96.
            u2aSPI_Control(handle, 1, 0, 1, 0, 0, 1, 0, 96);

            System.Console.WriteLine("");
            System.Console.Write(" Sending 10 bytes:");

            int I = 0;
            do
            {
                data[I] = checked((byte)(I + 16));
                System.Console.Write(" " + Conversion.Hex(data[I]));
                I = I + 1;
            }
            while (I <= 9);

            System.Console.WriteLine("");
            // Passing ref data[0] gives the native code the address of the first element, and the
            // array stays pinned for the call. Received bytes overwrite the sent values in place.
            length = u2aSPI_WriteAndRead(handle, 10, ref data[0]);

            // A negative length is an error code and is printed as a number only. The bytes in
            // data are not printed in this case.
            if (length < 0)
            {
                System.Console.WriteLine("Error " + Conversions.ToString(length));
            }
            else
            {
                System.Console.Write("Received " + Conversions.ToString(length) + " bytes:");

                // The loop prints exactly length bytes. A return of zero prints none, because the
                // last index is then -1.
                for (int i = 0; i <= length - 1; i += 1)
                {
                    System.Console.Write(" " + Conversion.Hex(data[i]));
                }

                System.Console.WriteLine("");
                System.Console.WriteLine("");
            }
        }

        /// <summary>
        /// STAThread runs the main thread in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The order matters: the handle that BlinkLED and TestSPI use is set by OpenUSB2ANY,
            // and CloseUSB2ANY then releases it.
            OpenUSB2ANY();
            BlinkLED();
            TestSPI();
            CloseUSB2ANY();
        }
    }
}
