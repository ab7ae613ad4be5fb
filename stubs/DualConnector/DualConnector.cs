// Stand-in for the terminal maker's DualConnector library and the payment terminal behind it,
// which can't be had here. The stand-in terminal answers a request by copying its fields into
// the reply. Replace this project with the real library on a till.
namespace DualConnector
{
    public interface ISAPacket
    {
        string TerminalID { get; set; }
        int OperationCode { get; set; }
        int CommandMode { get; set; }
        int CommandMode2 { get; set; }
        string CurrencyCode { get; set; }
        string Amount { get; set; }
        string ReferenceNumber { get; set; }
        string AuthorizationCode { get; set; }
    }

    public class SAPacket : ISAPacket
    {
        public string TerminalID { get; set; }
        public int OperationCode { get; set; }
        public int CommandMode { get; set; }
        public int CommandMode2 { get; set; }
        public string CurrencyCode { get; set; }
        public string Amount { get; set; }
        public string ReferenceNumber { get; set; }
        public string AuthorizationCode { get; set; }
    }

    public class DCLink
    {
        public string ErrorDescription { get; private set; }

        public int InitResources()
        {
            return 0;
        }

        // The stand-in terminal answers at once, so the timeout is never reached.
        public int Exchange(ref ISAPacket request, ref ISAPacket response, int timeout)
        {
            if (request.OperationCode == 0)
            {
                ErrorDescription = "The request has no operation code";
                return 1;
            }
            response.TerminalID = request.TerminalID;
            response.OperationCode = request.OperationCode;
            response.CommandMode = request.CommandMode;
            response.CommandMode2 = request.CommandMode2;
            response.CurrencyCode = request.CurrencyCode;
            response.Amount = request.Amount;
            response.ReferenceNumber = request.ReferenceNumber;
            response.AuthorizationCode = request.AuthorizationCode;
            return 0;
        }

        public void Dispose()
        {
        }
    }
}
