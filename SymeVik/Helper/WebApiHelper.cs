/*
 * Calls a remote REST service through RestSharp to activate, check for updates and submit
 * feedback. Each public call builds a RestRequest for its route and passes it with the base URL to
 * Execute, which runs it with a ten-second timeout and either returns the deserialized body or
 * throws an Exception whose message is derived from the response.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows;
using SymeVik.Model;
using RestSharp;

namespace SymeVik.Helper
{
    public static class WebApiHelper
    {
        /// <summary>
        /// Appended unencoded to the feedback route's query string as the apiKey parameter.
        /// </summary>
        public static string apiKey = "YOUR_API_KEY";

        /// <summary>
        /// Returns Data only for status 200 with a Completed response. A 400 body is parsed as
        /// ApiResult and its Message is thrown. Status 0, which RestSharp reports when no HTTP
        /// response arrived, throws a connection message. Any other status throws its enum name,
        /// such as NotFound. A 200 that is not Completed also reaches the last branch and throws
        /// "OK".
        /// </summary>
        public static async Task<T> Execute<T>(string url, RestRequest request)
        {
            // Timeout is in milliseconds, so 10000 allows ten seconds.
            var restClient = new RestClient(url){Timeout=10000};
            var restResponse = await restClient.ExecuteTaskAsync<T>(request);

            if (restResponse.StatusCode == HttpStatusCode.OK &&
                restResponse.ResponseStatus == ResponseStatus.Completed)
            {
                return restResponse.Data;
            }
            else if (restResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                var result = JsonConvert.DeserializeObject<ApiResult>(restResponse.Content);
                throw new Exception(result.Message);
            }
            else if ((int)restResponse.StatusCode == 0)
            {
                throw new Exception("The device can not connecting to the Internet.");
            }
            else
            {
                throw new Exception(restResponse.StatusCode.ToString());
            }
        }

        public static async Task<ActivateModel> GetActivate(string url, ActivateModel model)
        {
            var request = new RestRequest("Activate/v12", Method.POST);
            // AddObject turns the model's public properties into request parameters.
            request.AddObject(model);
            return await Execute<ActivateModel>(url, request);
        }
        public static async Task<ProductModel> GetUpdateCheck(string url, string code, string licenseKey = null)
        {
            // licenseKey is appended raw after the question mark, so code ABC with no key gives
            // the route Update/Check/ABC?.
            var request = new RestRequest("Update/Check/" + code + "?" + licenseKey, Method.GET);
            return await Execute<ProductModel>(url, request);
        }
        public static async Task<ApiResult> SubmitFeedback(string url, FeedbackModel feedback)
        {
            var request = new RestRequest("Contact/Create?apiKey=" + apiKey, Method.POST);
            request.AddObject(feedback);
            return await Execute<ApiResult>(url, request);
        }
    }
}
