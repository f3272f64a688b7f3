/*
 * Wraps the Channable REST API for one company and project: it builds endpoint URLs, sends
 * authenticated HTTP requests and turns JSON replies into response models. GetOrders, Ship and
 * Cancel each build a URL through GetEndpointUrl, pass it to ExecuteRequest and deserialize the
 * returned string with the platform JSON converter. A parse failure is wrapped in an exception
 * that carries the raw reply. The company id, project id and token are fixed at construction and
 * reused for every request.
 */
using Dynamicweb.Core.Json;
using Dynamicweb.Scheduling.PIM.Channable.Models;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Dynamicweb.Scheduling.PIM.Channable
{
    internal class ChannableClient
    {
        /// <summary>
        /// Default base address; it ends with a slash because GetEndpointUrl appends "companies/"
        /// directly after it.
        /// </summary>
        private const string endpointsServiceUrl = "https://api.channable.com/v1/";
        private const string endpointOrders = "orders";

        internal string CompanyId { get; }
        internal string ProjectId { get; }
        /// <summary>
        /// Sent as a bearer token in the Authorization header of every request.
        /// </summary>
        internal string Token { get; }

        internal ChannableClient(string companyId, string projectId, string token)
        {
            CompanyId = companyId;
            ProjectId = projectId;
            Token = token;
        }

        /// <summary>
        /// Fetches one page of orders. Offset and limit always go into the query string, while an
        /// empty startDate or endDate is left out of it. Network and HTTP errors reach the caller
        /// from ExecuteRequest as an exception that names the URL.
        /// </summary>
        internal OrdersEndpointResponseModel GetOrders(int offset, int limit, string startDate, string endDate)
        {
            var url = GetOrdersUrl(offset, limit, startDate, endDate);
            var jsonResult = ExecuteRequest(url, HttpMethod.Get.Method, string.Empty, string.Empty);
            try
            {
                return JsonConverter.Current.Deserialize<OrdersEndpointResponseModel>(jsonResult);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to deserialize orders endpoint data to OrdersEndpointResponseModel model: " + jsonResult, ex);
            }
        }

        /// <summary>
        /// Sends one request and returns the whole response body as text, read as UTF-8 after
        /// automatic gzip or deflate decompression. Any failure is rethrown as an exception whose
        /// message names the URL and whose inner exception holds the cause.
        /// </summary>
        private string ExecuteRequest(string url, string requestMethod, string requestBody, string requestBodyContentType)
        {
            var responseString = string.Empty;
            try
            {
                var httpWebRequest = WebRequest.CreateHttp(url);
                httpWebRequest.Headers.Set(HttpRequestHeader.Authorization, "Bearer " + Token);
                httpWebRequest.Accept = "*/*";
                httpWebRequest.Headers.Set(HttpRequestHeader.CacheControl, "no-cache");
                httpWebRequest.Headers.Set(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                httpWebRequest.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;

                httpWebRequest.Method = requestMethod;
                // An empty body gives zero bytes, so ContentLength is 0 and no request stream is
                // opened below; Cancel relies on this to post without a body.
                var requestBodyBytes = Encoding.UTF8.GetBytes(requestBody);
                httpWebRequest.ContentType = requestBodyContentType;
                httpWebRequest.ContentLength = requestBodyBytes.Length;
                try
                {
                    if (!httpWebRequest.Method.Equals(HttpMethod.Get.Method, StringComparison.OrdinalIgnoreCase)
                        && httpWebRequest.ContentLength > 0)
                    {
                        using (var requestStream = httpWebRequest.GetRequestStream())
                        {
                            requestStream.Write(requestBodyBytes, 0, requestBodyBytes.Length);
                        }
                    }
                    using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                    using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        responseString = streamReader.ReadToEnd();
                    }
                }
                catch (WebException ex)//Channable add details exception message in Response object. The property "Message" will contain only base exception message.
                {
                    // When there is no response, or its body is empty, ex.Message is used instead;
                    // Status then still tells what kind of failure occurred, such as a timeout or
                    // a protocol error.
                    string detailExceptionMessage = string.Empty;
                    if (ex.Response != null)
                    {
                        using (var streamReader = new StreamReader(ex.Response.GetResponseStream()))
                        {
                            detailExceptionMessage = streamReader.ReadToEnd();
                        }
                    }
                    var errorByIntegration = string.IsNullOrEmpty(detailExceptionMessage) ? ex.Message : detailExceptionMessage;
                    throw new Exception(string.Format(@"Unable to make http request. Status {0}. Error: {1}", ex.Status, errorByIntegration));
                }
            }
            catch (Exception ex)
            {
                // This also catches the exception built just above, so callers see the URL message
                // outermost, with the status and detail message as its inner exception.
                throw new Exception(@"The " + url + " request failed", ex);
            }
            return responseString;
        }

        /// <summary>
        /// Reports an order as shipped by posting JSON to orders/{orderId}/shipment. With a
        /// tracking URL the body is {"tracking_url": "&lt;url&gt;"}; with a null or empty one it is
        /// {}, so the request always carries a JSON object.
        /// </summary>
        internal ShipEndpointResponseModel Ship(string orderId, string trackUrl)
        {
            var url = GetEndpointUrl(endpointOrders) + "/" + orderId + "/shipment";
            string requestBody = string.Empty;
            string requestBodyContentType = "application/json";
            if (!string.IsNullOrEmpty(trackUrl))
            {
                requestBody = "{\"tracking_url\": \"" + trackUrl + "\"}";
            }
            else
            {
                requestBody = "{}";
            }
            var jsonResult = ExecuteRequest(url, HttpMethod.Post.Method, requestBody, requestBodyContentType);
            try
            {
                return JsonConverter.Current.Deserialize<ShipEndpointResponseModel>(jsonResult);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to deserialize ship endpoint data to ShipEndpointResponseModel model: " + jsonResult, ex);
            }
        }

        /// <summary>
        /// Posts an empty body to orders/{orderId}/cancel; orderId must be the id as the service
        /// knows it, because it is inserted into the path unchanged.
        /// </summary>
        internal CancelEndpointResponseModel Cancel(string orderId)
        {
            var url = GetEndpointUrl(endpointOrders) + "/" + orderId + "/cancel";
            var jsonResult = ExecuteRequest(url, HttpMethod.Post.Method, string.Empty, string.Empty);
            try
            {
                return JsonConverter.Current.Deserialize<CancelEndpointResponseModel>(jsonResult);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to deserialize cancel endpoint data to CancelEndpointResponseModel model: " + jsonResult, ex);
            }
        }

        /// <summary>
        /// Example: offset 200, limit 100 and both dates set give "&lt;orders
        /// url&gt;?offset=200&amp;limit=100&amp;start_date=...&amp;end_date=...", with the dates
        /// appended exactly as passed in.
        /// </summary>
        private string GetOrdersUrl(int offset, int limit, string startDate, string endDate)
        {
            string ordersUrl = string.Format("{0}?offset={1}&limit={2}", GetEndpointUrl(endpointOrders), offset, limit);
            if (!string.IsNullOrEmpty(startDate))
            {
                ordersUrl += "&start_date=" + startDate;
            }
            if (!string.IsNullOrEmpty(endDate))
            {
                ordersUrl += "&end_date=" + endDate;
            }
            return ordersUrl;
        }

        /// <summary>
        /// The CHANNABLE_API_URL environment variable, when set, replaces the default base and must
        /// likewise end with a slash. Example: company c1, project p1 and endpoint orders give base
        /// + "companies/c1/projects/p1/orders".
        /// </summary>
        private string GetEndpointUrl(string endpointName)
        {
            return (Environment.GetEnvironmentVariable("CHANNABLE_API_URL") ?? endpointsServiceUrl) + "companies/" + CompanyId + "/projects/" + ProjectId + "/" + endpointName;
        }
    }
}
