/*
 * Posts a JSON body to a caller-given URL with app credential and transaction-id headers, and
 * hands back the response text. The bool result says whether a success status was read. The
 * classes below give the JSON shapes: a request with name, account number, IFSC and transaction
 * id; a response with status, code, account-check details and a name-match flag; and an error
 * object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Penny_Drop
{
    class APIRequest
    {
        /// <summary>
        /// Posts requestJson as a JSON body and always sets responseJson before returning. True means
        /// a success status and its body were read. False means responseJson holds an error body, a
        /// JSON error object or plain error text.
        /// </summary>
        public bool callApi(string url, string requestJson, ref string responseJson, string tranId)
        {
            // SecurityProtocol is process-wide, so this forces TLS 1.2 on every later connection
            // in the process, not only this call.
            ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            try
            {
                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(url);
                httpWReq.Method = "POST";
                httpWReq.ProtocolVersion = HttpVersion.Version11;
                httpWReq.Headers.Add("appId", "YOUR_APP_ID");
                httpWReq.Headers.Add("appKey", "YOUR_APP_KEY");
                // The transaction id comes from the caller on each call; every other header is
                // fixed.
                httpWReq.Headers.Add("transactionId", tranId);
                httpWReq.ContentType = "application/json";
                byte[] data1 = Encoding.UTF8.GetBytes(requestJson);
                // ContentLength must equal the UTF-8 byte count, not the string length; "₹" is one
                // char but three bytes.
                httpWReq.ContentLength = data1.Length;
                httpWReq.Timeout = 300000; //set timeout as 300 seconds
                using (Stream stream = httpWReq.GetRequestStream())
                {
                    stream.Write(data1, 0, data1.Length);
                }
                // GetResponse throws WebException for 4xx and 5xx statuses, so inside this block
                // the status was a success.
                using (System.Net.HttpWebResponse httpWRes = (HttpWebResponse)httpWReq.GetResponse())
                {
                    if (httpWRes == null)
                    {
                        // Serializing RespErrorClass gives the caller a JSON error object with
                        // statusCode "505" rather than plain text.
                        var json = new System.Web.Script.Serialization.JavaScriptSerializer();
                        RespErrorClass res_error = new RespErrorClass();
                        res_error.status = "Failure";
                        res_error.statusCode = "505";
                        res_error.error = "Received null response from underlying service";
                        responseJson = json.Serialize(res_error);
                        return false;
                    }
                    using (var reader = new StreamReader(httpWRes.GetResponseStream(), Encoding.UTF8))
                    {
                        responseJson = reader.ReadToEnd();  //get response
                    }
                    return true;
                }
            }
            catch(WebException ex)
            {
                // For an HTTP error status ex.Response holds the server's reply and its body is
                // passed on; for a timeout or connection failure it is null.
                using (var errorResponse = (HttpWebResponse)ex.Response)
                {
                    if (errorResponse != null)
                    {
                        using (var reader = new StreamReader(errorResponse.GetResponseStream()))
                            responseJson = reader.ReadToEnd();
                    }
                    else
                    {
                        responseJson = "WebException: No response from the server.";
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Other failures, such as a malformed URL making WebRequest.Create throw, return
                // only the exception message.
                responseJson = ex.Message;
                return false;
            }
        }
    }

    public class BankAccountVerification
    {
        public string bankResponse { get; set; }
        public string ifsc { get; set; }
        public string accountNumber { get; set; }
        public string accountName { get; set; }
        public bool bankTxnStatus { get; set; }
    }

    public class NameMatch
    {
        public bool match { get; set; }
    }

    public class Result
    {
        /// <summary>
        /// Holds the account-check details; nameMatch sits beside it rather than inside it.
        /// </summary>
        public BankAccountVerification bankAccountVerification { get; set; }
        public NameMatch nameMatch { get; set; }
    }

    /// <summary>
    /// Success response shape; statusCode here is an int, while RespErrorClass declares it as a
    /// string.
    /// </summary>
    public class PennyDrop_Resp
    {
        public string status { get; set; }
        public int statusCode { get; set; }
        public Result result { get; set; }
    }

    class RespErrorClass
    {
        public string status { get; set; }
        public string statusCode { get; set; }
        public string error { get; set; }
    }

    // portal request
    public class PenDropReq
    {
        /// <summary>
        /// Property names are lowercase, and the JSON serializers use them as the key names.
        /// </summary>
        public string name { get; set; }
        public string bankAccountNumber { get; set; }
        public string ifsc { get; set; }
        public string transactionId { get; set; }
    }
    public class PortalRequestClass
    {
        public string Name { get; set; }
        public string ByteArray { get; set; }
        public string transactionId { get; set; }
    }
}
