/*
 * Wraps WebClient calls for GET and JSON uploads so that every failure becomes a null result
 * instead of an exception. Each call builds a fresh MenuForm.WebClientWithTimeout and lets
 * SetTimeout apply the shared TimeoutMs value and proxy settings. It then adds headers and sends.
 * Upload failures are written to the console along with any error body the server returned.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Threading;
using System.Security.Cryptography;

namespace PointManagement
{
    public class SimpleWebClient
    {
        public int TimeoutMs
        {
            get
            {
                return this._timeoutMs;
            }
            set
            {
                this._timeoutMs = value;
            }
        }
        /// <summary>
        /// The default of 30000 ms is 30 seconds. It is read at each request, so a change through
        /// TimeoutMs applies from the next call, and no range check is made.
        /// </summary>
        private int _timeoutMs = 30000;

        public SimpleWebClient()
        {
            // Any exception from Config.ConfigureTls is swallowed, so building the client never
            // fails because of it.
            this.SafeInitialize();
        }

        private void SafeInitialize()
        {
            try
            {
                Config.ConfigureTls();
            }
            catch
            {
            }
        }

        public string DownloadString(string url)
        {
            try
            {
                // A new client per call means headers and settings from one request never carry
                // into another.
                using (WebClient client = new MenuForm.WebClientWithTimeout())
                {
                    client.Headers.Add("User-Agent", "Mozilla/5.0");
                    SetTimeout(client, _timeoutMs);
                    return client.DownloadString(url);
                }
            }
            catch
            {
                // Any failure, such as a bad url or a timeout, returns null, so callers must check
                // for null and cannot tell the causes apart.
                return null;
            }
        }

        public string UploadString(string url, string method, string data)
        {
            try
            {
                using (WebClient client = new MenuForm.WebClientWithTimeout())
                {
                    SetTimeout(client, _timeoutMs);
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    client.Headers.Add(HttpRequestHeader.Accept, "application/json");
                    return client.UploadString(url, method, data);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UploadString 중 오류 발생: " + ex.Message);
                if (ex is WebException)
                {
                    WebException webEx = ex as WebException;
                    // Response is null when no server reply arrived, as with a timeout or a name
                    // lookup failure, and then only the message is logged.
                    if (webEx.Response != null)
                    {
                        // Reading the error body is guarded so a failure here cannot escape the
                        // catch block, and the method still returns null.
                        try
                        {
                            using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                            {
                                string errorResponse = reader.ReadToEnd();
                                Console.WriteLine("서버 오류 응답: " + errorResponse);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return null;
            }
        }

        public string UploadString(string url, string method, string data, string token)
        {
            try
            {
                using (WebClient client = new MenuForm.WebClientWithTimeout())
                {
                    SetTimeout(client, _timeoutMs);
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    client.Headers.Add(HttpRequestHeader.Accept, "application/json");
                    // A null or empty token sends no Auth-Token header, which makes the request
                    // the same as the three-argument overload.
                    if (!string.IsNullOrEmpty(token))
                    {
                        client.Headers["Auth-Token"] = token;
                    }
                    return client.UploadString(url, method, data);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UploadString(token) 중 오류 발생: " + ex.Message);
                if (ex is WebException)
                {
                    WebException webEx = ex as WebException;
                    if (webEx.Response != null)
                    {
                        try
                        {
                            using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                            {
                                string errorResponse = reader.ReadToEnd();
                                Console.WriteLine("서버 오류 응답: " + errorResponse);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return null;
            }
        }

        private static void SetTimeout(WebClient client, int timeout)
        {
            // The cast runs first, so if the client is not a WebClientWithTimeout the exception is
            // swallowed and the proxy lines are skipped too.
            try
            {
                // WebClient 는 제한 시간을 내주지 않으므로 요청마다 제한 시간을 거는 WebClientWithTimeout 에 맡긴다
                ((MenuForm.WebClientWithTimeout)client).Timeout = timeout;
                // Each client gets a fresh WebProxy that uses the process's default credentials.
                client.Proxy = new WebProxy();
                client.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }
            catch
            {
            }
        }
    }
}
