// Stand-in for the vendor's web service that Helper/WebApiHelper.cs calls, which cannot be had.
// It listens on 127.0.0.1 only and answers the three calls the program makes:
//   POST Activate/v12        -> 400 with an ApiResult {"Message": ...}: activation is always refused;
//   GET  Update/Check/{code} -> 200 with a ProductModel {"LatestVersion": <the version it was started with>};
//   POST Contact/Create      -> 200 with an ApiResult {"Message": ...}.
// Anything else gets 404.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace VendorService
{
    public class VendorServer : IDisposable
    {
        public const string ActivationRefused = "This licence cannot be activated.";
        public const string FeedbackReceived = "Thank you, your message has been received.";

        private readonly HttpListener _listener;
        private readonly double _latestVersion;
        private readonly Task _loop;

        private VendorServer(int port, double latestVersion)
        {
            _latestVersion = latestVersion;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _loop = Task.Run(Serve);
        }

        /// <summary>Starts listening on http://127.0.0.1:port/; Dispose stops it.</summary>
        public static VendorServer Start(int port, double latestVersion)
        {
            return new VendorServer(port, latestVersion);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Stop and Close end the wait with an exception.
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    context.Response.Abort();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + (body.Length > 0 ? " " + body : ""));

            int status;
            string json;
            if (request.HttpMethod == "POST" && path.Equals("/Activate/v12", StringComparison.OrdinalIgnoreCase))
            {
                status = 400;
                json = "{\"Message\":\"" + ActivationRefused + "\"}";
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("/Update/Check/", StringComparison.OrdinalIgnoreCase)
                && path.Length > "/Update/Check/".Length)
            {
                status = 200;
                json = "{\"LatestVersion\":" + _latestVersion.ToString("R", CultureInfo.InvariantCulture) + "}";
            }
            else if (request.HttpMethod == "POST" && path.Equals("/Contact/Create", StringComparison.OrdinalIgnoreCase))
            {
                status = 200;
                json = "{\"Message\":\"" + FeedbackReceived + "\"}";
            }
            else
            {
                status = 404;
                json = null;
            }

            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            if (json != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
            try
            {
                _loop.Wait(5000);
            }
            catch (AggregateException)
            {
            }
        }
    }
}
