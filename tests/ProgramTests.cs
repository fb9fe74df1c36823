/*
 * Runs the example program as a separate mono process and checks what it prints, faking the
 * plugged-in adapters through an environment variable. Each test calls Run with a comma-separated
 * list of serial numbers, then matches stdout for the program's messages or stderr for its LED
 * writes.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Xunit;

namespace USB2ANY_VB_Example.Tests;

public class ProgramTests
{
    /// <summary>
    /// The program path comes from an assembly metadata entry keyed "Exe"; Single throws if it is
    /// missing or listed twice.
    /// </summary>
    static readonly string Exe = typeof(ProgramTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Exe").Value!;

    /// <summary>Runs the program under mono with these adapters plugged in; returns what it prints.</summary>
    static (string Out, string Err) Run(string adapters)
    {
        var start = new ProcessStartInfo("mono", Exe) { RedirectStandardOutput = true, RedirectStandardError = true };
        // An empty string means no adapter is plugged in.
        start.Environment["USB2ANY_STANDIN_ADAPTERS"] = adapters;
        using var process = Process.Start(start)!;
        // Stderr is drained in the background while stdout is read, so neither pipe can fill and
        // stall the child.
        var err = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, err.Result);
    }

    [Fact]
    public void OpenFindsTheAdaptersAndOpensTheFirst()
    {
        var (output, _) = Run("U2A0001,U2A0002");
        Assert.Contains("Found 2 USB2ANY controller(s).", output);
        Assert.Contains("Opened USB2ANY S/N U2A0001", output);
    }

    [Fact]
    public void WithNoAdapterNothingIsOpenedOrClosedAndTheSpiTestFails()
    {
        var (output, _) = Run("");
        Assert.Contains("Found 0 USB2ANY controller(s).", output);
        Assert.DoesNotContain("Opened", output);
        Assert.DoesNotContain("Closed", output);
        // A negative status code printed alone on its line.
        Assert.Matches(@"\nError -\d+\n", output);
    }

    [Fact]
    public void OpenFailureIsReportedWithTheStatusText()
    {
        // The serial number is longer than the 16 characters that OpenUSB2ANY leaves room for.
        var (output, _) = Run("U2A-SERIAL-NUMBER-0001");
        Assert.Matches(@"Open failed - Error -\d+: \w", output);
        Assert.DoesNotContain("Closed", output);
    }

    [Fact]
    public void SpiTestSendsTenBytesAndReceivesThemBack()
    {
        var (output, _) = Run("U2A0001");
        Assert.Contains(" Sending 10 bytes: 10 11 12 13 14 15 16 17 18 19\n", output);
        Assert.Contains("Received 10 bytes: 10 11 12 13 14 15 16 17 18 19\n", output);
    }

    [Fact]
    public void CloseReleasesTheAdapterThatWasOpened()
    {
        var (output, _) = Run("U2A0001,U2A0002");
        Assert.Contains("Closed USB2ANY S/N U2A0001", output);
    }

    [Fact]
    public void BlinkLedStepsTheLedOffOnOffOnElevenTimes()
    {
        var (_, err) = Run("U2A0001");
        var writes = err.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
        // Stderr must hold exactly 44 lines: the four-step pattern repeated 11 times, in order,
        // with nothing else.
        Assert.Equal(Enumerable.Repeat(new[] { "LED off", "LED on", "LED off", "LED on" }, 11).SelectMany(w => w), writes);
    }
}
