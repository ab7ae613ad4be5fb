using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using Xunit;

public class ProgramTests
{
    static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();

    // Runs the built program with one JSON argument and returns what it printed.
    static string Run(Dictionary<string, string> request)
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Restored in finally, so a run that throws, as with a missing terminal id, still leaves
        // the console as it was.
        Console.SetOut(output);
        try
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dual-connector-cli.exe");
            AppDomain.CurrentDomain.ExecuteAssembly(exe, new[] { Serializer.Serialize(request) });
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    static Dictionary<string, string> Request(string operation)
    {
        return new Dictionary<string, string>
        {
            { "responsePath", Path.GetTempFileName() },
            { "operation", operation },
            { "terminalId", "00000001" },
            { "amount", "10000" },
            { "transId", "123456789012" },
            { "authCode", "A1B2C3" },
        };
    }

    static Dictionary<string, object> Reply(string path)
    {
        var text = File.ReadAllText(path);
        // Each reply file is read once and then removed, so temp files do not pile up between
        // runs.
        File.Delete(path);
        return Serializer.Deserialize<Dictionary<string, object>>(text);
    }

    // The reply holds exactly the fields the operation sets; every other field stays empty.
    [Theory]
    [InlineData("pay", "{OperationCode:1, CurrencyCode:'643', Amount:'10000'}")]
    [InlineData("revert", "{OperationCode:29, CurrencyCode:'643', Amount:'10000', ReferenceNumber:'123456789012', AuthorizationCode:'A1B2C3'}")]
    [InlineData("revert-before-z", "{OperationCode:4, CurrencyCode:'643', Amount:'10000', ReferenceNumber:'123456789012', AuthorizationCode:'A1B2C3'}")]
    [InlineData("cancel", "{OperationCode:53, CurrencyCode:'643', Amount:'10000'}")]
    [InlineData("z-report", "{OperationCode:59}")]
    [InlineData("x-report", "{OperationCode:63, CommandMode2:20}")]
    [InlineData("x-report-full", "{OperationCode:63, CommandMode2:21}")]
    [InlineData("last-receipt-copy", "{OperationCode:63, CommandMode:1, CommandMode2:22}")]
    public void EachOperationSendsItsFields(string operation, string fields)
    {
        var request = Request(operation);
        // Starts from an all-empty reply carrying only the request's terminal id, so any field the
        // operation sets by mistake makes the comparison fail.
        var expected = new Dictionary<string, object>
        {
            { "TerminalID", "00000001" }, { "OperationCode", 0 }, { "CommandMode", 0 }, { "CommandMode2", 0 },
            { "CurrencyCode", null }, { "Amount", null }, { "ReferenceNumber", null }, { "AuthorizationCode", null },
        };
        // Overlays the operation's fields; for x-report, OperationCode becomes 63 and CommandMode2
        // becomes 20, and the rest stay empty.
        foreach (var field in Serializer.Deserialize<Dictionary<string, object>>(fields))
        {
            expected[field.Key] = field.Value;
        }

        // A successful run prints nothing.
        Assert.Equal("", Run(request));
        Assert.Equal(expected, Reply(request["responsePath"]));
    }

    [Fact]
    public void UnknownOperationIsSentAndItsFailureReported()
    {
        var request = Request("refund");

        Assert.StartsWith("Exchange:", Run(request));
        Assert.Equal(1, Environment.ExitCode);
        // The exit code belongs to the whole test process, so it is reset here to keep it from
        // leaking into other tests.
        Environment.ExitCode = 0;
        Assert.Equal(0, Reply(request["responsePath"])["OperationCode"]);
    }

    [Fact]
    public void MissingTerminalIdThrowsAndWritesNoReply()
    {
        var request = Request("pay");
        // GetTempFileName already created the file, so it is deleted first for the check below to
        // mean anything.
        File.Delete(request["responsePath"]);
        request.Remove("terminalId");

        Assert.Throws<KeyNotFoundException>(() => Run(request));
        Assert.False(File.Exists(request["responsePath"]));
    }
}
