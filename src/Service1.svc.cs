/*
 * Implements both operations of the contract. Each one logs the incoming request through a stored
 * procedure, which returns a log id. It then calls an external URL read from configuration and
 * later updates the same log row with the reply text, so the insert must come before the update.
 * ByUsingJson sends JSON through APIRequest.callApi and rebuilds the reply into a fixed success or
 * failure shape before deserializing it. GetData decodes a base64 image into a temp file, posts it
 * as multipart form data and returns the raw reply text.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Collections;
using System.Configuration;
using System.Net.Http.Headers;
using System.Web;
using JsonDocument = System.Text.Json.JsonDocument;
using JsonElement = System.Text.Json.JsonElement;

namespace Penny_Drop
{
    public class Service1 : IService1
    {
        #region Method to send request as Penny drop data in JSON format to get the response.
        public PennyDrop_Resp ByUsingJson(PenDropReq req)
        {
            String url = ConfigurationManager.AppSettings["BankVerificationUrl"];
            string data = string.Empty;
            object errCode;
            APIRequest request = new APIRequest();
            DAL _objDAL = new DAL();
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, Encoding.UTF8))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(sw, req);

                    // StreamWriter buffers its output, so without the flush the stream could still
                    // be empty when it is read.
                    sw.Flush();

                    // Rewinds to the start; otherwise ReadToEnd starts at the end of what was
                    // written and returns an empty string.
                    ms.Position = 0;

                    data = new StreamReader(ms).ReadToEnd();
                }
            }

            Hashtable htIn = new Hashtable();
            htIn.Clear();
            htIn.Add("@RequestUri", OperationContext.Current.IncomingMessageHeaders.To.ToString());
            htIn.Add("@RequestMessage", data);
            // The returned id identifies the log row that SP_UpdateLogs updates with the final
            // response further down.
            int logId = _objDAL.execute_sprc_with_return("sp_TPA_InsertServiceLog", htIn);

            string transId = string.Empty;
            // The body in data was serialized before this point, so a generated id reaches callApi
            // only through transId and is not in the sent JSON.
            if (!string.IsNullOrEmpty(req.transactionId))
            {
                //transactionId passed by user
                transId = req.transactionId;
            }
            else
            {
                //transactionId created if not passed by user
                req.transactionId = Guid.NewGuid().ToString();
                transId = req.transactionId;
            }

            var responseText = string.Empty;
            errCode = null;
            bool respStatus = request.callApi(url, data, ref responseText, transId);
            if (!respStatus && !responseText.TrimStart().StartsWith("{"))
            {
                //plain error text (no reply, or an exception's message): answered as the failure that callApi gives for a null response
                responseText = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(
                    new RespErrorClass() { status = "Failure", statusCode = "505", error = responseText });
            }
            // Parse throws on text that is not valid JSON, which is why plain error text is
            // wrapped in a JSON object first.
            JsonDocument doc = JsonDocument.Parse(responseText);
            JsonElement root = doc.RootElement;

            // GetProperty throws if statusCode is missing. ToString on the boxed JsonElement gives
            // the raw text for a number and the unquoted value for a string, so both 200 and "200"
            // match below.
            errCode = root.GetProperty("statusCode");

            if (errCode.ToString() == "200")
            {
                // The full path result.bankAccountVerification.accountName must exist, or
                // GetProperty throws.
                var nameFetched = root.GetProperty("result").GetProperty("bankAccountVerification").GetProperty("accountName").GetString();
                // bool.ToString gives "True" or "False", so it is lowercased below to form a JSON
                // literal.
                var nameMatched = root.GetProperty("result").GetProperty("nameMatch").GetProperty("match").GetBoolean().ToString();
                responseText = responseText.Replace("200_", "");
                // The reply is rebuilt with the caller's own ifsc and account number.
                // JavaScriptStringEncode escapes quotes and backslashes so these values cannot
                // break the JSON.
                responseText = "{\"status\": \"success\"," +
                                "\"statusCode\":" + errCode + "," +
                                "\"result\": {\"bankAccountVerification\": " +
                                "{\"bankResponse\": \"Transaction Successful\"," +
                                "\"ifsc\": \"" + HttpUtility.JavaScriptStringEncode(req.ifsc) + "\"," +
                                "\"accountNumber\": \"" + HttpUtility.JavaScriptStringEncode(req.bankAccountNumber) + "\"," +
                                "\"accountName\": \"" + HttpUtility.JavaScriptStringEncode(nameFetched) + "\"," +
                                "\"bankTxnStatus\": true}," +
                                "\"nameMatch\": " +
                                "{\"match\": " + nameMatched.ToLower() + "}}}";
            }
            else
            {
                responseText = responseText.Replace(errCode.ToString(), "");
                // The failure shape has the same fields, with an empty accountName and both flags
                // false, so PennyDrop_Resp always receives the same layout.
                responseText = "{\"status\": \"failure\"," +
                                "\"statusCode\":" + errCode.ToString() + "," +
                                "\"result\": {\"bankAccountVerification\": " +
                                "{\"bankResponse\": \"Transaction Failed\"," +
                                "\"ifsc\": \"" + HttpUtility.JavaScriptStringEncode(req.ifsc) + "\"," +
                                "\"accountNumber\": \"" + HttpUtility.JavaScriptStringEncode(req.bankAccountNumber) + "\"," +
                                "\"accountName\": \"\"," +
                                "\"bankTxnStatus\": false}," +
                                "\"nameMatch\": " +
                                "{\"match\": false}}}";
            }
            // Releases the document's pooled buffers; root must not be read after this.
            doc.Dispose();

            htIn.Clear();
            htIn.Add("@Id", logId);
            htIn.Add("@ResMessage", responseText);
            // The stored text is the rebuilt JSON, not the upstream reply.
            _objDAL.execute_sprc("SP_UpdateLogs", htIn);

            responseText = responseText.Replace("\"error\": null,", "");
            return JsonConvert.DeserializeObject<PennyDrop_Resp>(responseText);
        }
        #endregion

        #region Method to send Image file as request of Penny drop to get the JSON response.
        //passing OCR request for transId
        public string GetData(PortalRequestClass req)
        {

            String url = ConfigurationManager.AppSettings["BankVerificationUrl"];
            // These values are sent below as the appid and appkey request headers.
            string appid = "YOUR_APP_ID";
            string appkey = "YOUR_APP_KEY";
            // This default is always replaced by the block below.
            string transId = "testingWithSample2";

            if (!string.IsNullOrEmpty(req.transactionId))
            {
                //transactionId passed by user
                transId = req.transactionId;
            }
            else
            {
                //transactionId created if not passed by user
                req.transactionId = Guid.NewGuid().ToString();
                transId = req.transactionId;
            }


            string name = req.Name;
            string base64String = req.ByteArray;

            string filename = "ByteArrayStorage.txt";
            string BaseDir = Path.GetTempPath();
            string response = string.Empty;
            // The random prefix keeps concurrent requests from writing to the same temp file.
            string fullPath = Path.Combine(BaseDir, Guid.NewGuid().ToString() + "_" + filename);

            // Throws FormatException on invalid base64 and ArgumentNullException when ByteArray is
            // null, both before anything is logged.
            byte[] imageBytes = Convert.FromBase64String(base64String);

            File.WriteAllBytes(fullPath, imageBytes);
            Hashtable ht = new Hashtable();

            DAL _objDAL = new DAL();

            #region For portal
            //Creating the object to log the request without the image data
            PortalRequestClass portalReq = new PortalRequestClass();
            portalReq.Name = req.Name;
            // Clearing ByteArray keeps the image data out of the log row.
            portalReq.ByteArray = null;
            portalReq.transactionId = transId;

            //Serialize to insert in log
            string requestForLog = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(portalReq);

            //Inserting to Logs
            ht.Clear();
            ht.Add("@RequestUri", OperationContext.Current.IncomingMessageHeaders.To.ToString());
            ht.Add("@RequestMessage", requestForLog);
            int logId = _objDAL.execute_sprc_with_return("sp_TPA_InsertServiceLog", ht);
            #endregion

            // A new client is created and disposed for each call. Its default headers carry the
            // credentials and transaction id on the POST.
            using (HttpClient client = new HttpClient())
            using (var formData = new MultipartFormDataContent())
            {

                #region for using short data
                //First part
                //Hyperverge content will contain : Id & Name Type
                client.DefaultRequestHeaders.Add("appid", appid);
                client.DefaultRequestHeaders.Add("appkey", appkey);
                client.DefaultRequestHeaders.Add("transactionId", transId);
                // StringContent throws if Name is null.
                formData.Add(new StringContent(name), "name");
                #endregion

                //Second Part
                //Hyperverge image will contain Image file
                using (FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose))
                {
                    var content = new StreamContent(stream);
                    // The file part is sent under the form field name cheque, with the fixed
                    // filename rather than the random temp name.
                    content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "cheque",
                        FileName = filename
                    };

                    formData.Add(content);

                    var responseTask = client.PostAsync(url, formData);
                    // Blocks the request thread until the post completes; a failed send surfaces
                    // here as an AggregateException.
                    responseTask.Wait();

                    if (responseTask.Result.Equals(null) || responseTask.Result.Equals(""))
                    {
                        response = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(
                            new RespErrorClass() { status = "Failure", statusCode = "505", error = "Received null response from underlying service" });
                    }
                    else
                    {
                        // The body is read whatever the HTTP status code is, so error replies are
                        // returned and logged as they are.
                        var resultTask = responseTask.Result.Content.ReadAsStringAsync();
                        resultTask.Wait();
                        response = resultTask.Result;
                    }

                    // The log row is updated before returning, while the file stream is still
                    // open.
                    ht.Clear();
                    ht.Add("@Id", logId);
                    ht.Add("@ResMessage", response);
                    _objDAL.execute_sprc("SP_UpdateLogs", ht);
                    return response;
                }
            }
        }
        #endregion
    }
}
