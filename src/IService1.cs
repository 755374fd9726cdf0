/*
 * Declares a web service contract with two JSON POST operations: one takes an image upload
 * request, the other a bank account verification request.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Penny_Drop
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "/OcrReq",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            Method = "POST")]
        string GetData(PortalRequestClass req);

        /// <summary>
        /// Unlike /OcrReq, which returns a string, this operation returns a typed response object
        /// written as JSON.
        /// </summary>
        [OperationContract]

        [WebInvoke(UriTemplate = "/BankVerification",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            Method = "POST")]
        PennyDrop_Resp ByUsingJson(PenDropReq req);
    }
}
