/*
 * Runs one terminal operation from the command line. The first argument is a JSON object of
 * strings giving the operation name, terminal ID and output path, plus the amount, transaction ID
 * and authorization code for the operations that use them. Main maps the operation name to codes
 * and fields on a request packet and sends it through the DualConnector link in a single exchange.
 * It then writes the reply packet as JSON to the given path. Link setup and exchange errors are
 * printed to the console, and only an exchange error sets exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using DualConnector;

namespace dual_connector_cli
{
    class Program
    {
        /// <summary>
        /// These values go into OperationCode, except OP_REPORT_SHORT, OP_REPORT_FULL and
        /// OP_RECEIPT_COPY, which are written to CommandMode2 under OP_USER_COMMAND.
        /// </summary>
        const int OP_PAYMENT = 1;
        const int OP_CANCEL_PAYMENT = 4;
        const int OP_REPORT_SHORT = 20;
        const int OP_REPORT_FULL = 21;
        const int OP_RECEIPT_COPY = 22;
        const int OP_CHECK_SYSTEM = 26;
        const int OP_REVERT = 29;
        const int OP_EMERGENCY_DECLINE = 53;
        const int OP_RECONCILIATION = 59;
        const int OP_USER_COMMAND = 63;

        /// <summary>
        /// Sent as a string with each money operation: pay, revert, revert-before-z and cancel.
        /// </summary>
        const string CURRENCY_CODE = "643";

        static void Main(string[] args)
        {
            var serializer = new JavaScriptSerializer();
            // Throws if no argument is given or it is not a JSON object of strings; responsePath,
            // operation and terminalId must then be present, or the indexers below throw
            // KeyNotFoundException.
            var parsed = serializer.Deserialize<Dictionary<string, string>>(args[0]);

            var responsePath = parsed["responsePath"];

            // pay, revert, revert-before-z, cancel, z-report, x-report, x-report-full, last-receipt-copy
            var operation = parsed["operation"];

            var terminalId = parsed["terminalId"];
            string amount = null;
            string transId = null;
            string authCode = null;
            // TryGetValue leaves each variable null when its key is absent, so operations that
            // don't need these keys can omit them.
            parsed.TryGetValue("amount", out amount);
            parsed.TryGetValue("transId", out transId);
            parsed.TryGetValue("authCode", out authCode);

            var dcLink = new DCLink();
            ISAPacket packet = new SAPacket();
            ISAPacket responsePacket = new SAPacket();

            int hrInit = dcLink.InitResources();
            if (hrInit != 0)
            {
                Console.WriteLine(string.Format("Init resource:{0}-{1}", hrInit, dcLink.ErrorDescription));
            }

            packet.TerminalID = terminalId;

            switch (operation)
            {
                case "pay":
                    packet.OperationCode = OP_PAYMENT;
                    packet.CurrencyCode = CURRENCY_CODE;
                    packet.Amount = amount;
                    break;

                case "revert":
                    packet.OperationCode = OP_REVERT;
                    packet.CurrencyCode = CURRENCY_CODE;
                    packet.Amount = amount;
                    packet.ReferenceNumber = transId;
                    packet.AuthorizationCode = authCode;
                    break;

                // Carries the same fields as revert; only the operation code differs, 4 instead of
                // 29.
                case "revert-before-z":
                    packet.OperationCode = OP_CANCEL_PAYMENT;
                    packet.CurrencyCode = CURRENCY_CODE;
                    packet.Amount = amount;
                    packet.ReferenceNumber = transId;
                    packet.AuthorizationCode = authCode;
                    break;

                case "cancel":
                    packet.OperationCode = OP_EMERGENCY_DECLINE;
                    packet.CurrencyCode = CURRENCY_CODE;
                    packet.Amount = amount;
                    break;

                case "z-report":
                    packet.OperationCode = OP_RECONCILIATION;
                    break;

                // The report and receipt-copy cases share user command 63, and CommandMode2
                // selects the action; the receipt copy also sets CommandMode to 1.
                case "x-report":
                    packet.OperationCode = OP_USER_COMMAND;
                    packet.CommandMode2 = OP_REPORT_SHORT;
                    break;

                case "x-report-full":
                    packet.OperationCode = OP_USER_COMMAND;
                    packet.CommandMode2 = OP_REPORT_FULL;
                    break;

                case "last-receipt-copy":
                    packet.OperationCode = OP_USER_COMMAND;
                    packet.CommandMode = 1;
                    packet.CommandMode2 = OP_RECEIPT_COPY;
                    break;
            }

            // Waits up to 180000 ms, three minutes, for the terminal's reply. A nonzero result is
            // printed and makes the process exit with code 1; the response file is still written
            // from whatever the reply packet holds.
            int hrExchange = dcLink.Exchange(ref packet, ref responsePacket, 180000);
            if (hrExchange != 0)
            {
                Console.WriteLine(string.Format("Exchange:{0}-{1}", hrExchange, dcLink.ErrorDescription));
                Environment.ExitCode = 1;
            }

            // Overwrites any existing file at responsePath with the reply packet's properties
            // serialized as JSON.
            System.IO.File.WriteAllText(responsePath, serializer.Serialize(responsePacket));
            dcLink.Dispose();
        }
    }
}
