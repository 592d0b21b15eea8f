/*
 * Calls the stub point server named by POINT_SERVER outside the UI, playing the tablet and reading
 * shop state for assertions. Every request goes through Send. Helpers that need a token get a
 * fresh one from Token on each call, so no session is shared between them. Ui runs ResetShop
 * before and after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace PointManagement.Tests
{
    // 테스트 도우미: POINT_SERVER 의 스텁 서버를 직접 부른다 (태블릿 역할, 상태 확인)
    public static class Stub
    {
        public const string Password = "shop1001!";

        public static string Url => Environment.GetEnvironmentVariable("POINT_SERVER").TrimEnd('/');

        // (HTTP 상태 코드, 응답 JSON)
        public static KeyValuePair<int, Dictionary<string, object>> Send(string method, string path, string json = null, string token = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.Method = method;
            request.Timeout = 10000;
            if (token != null) request.Headers["Authorization"] = token;
            if (json != null)
            {
                request.ContentType = "application/json";
                byte[] body = Encoding.UTF8.GetBytes(json);
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            // HttpWebRequest throws WebException for error status codes. Taking its Response keeps
            // the status and body so callers can check refusals, while failures with no response
            // still throw.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string text = reader.ReadToEnd();
                // Bodies that do not start with a brace, including empty ones, give null data, so
                // callers that index Value rely on a JSON object reply.
                var data = text.TrimStart().StartsWith("{") ? new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text) : null;
                return new KeyValuePair<int, Dictionary<string, object>>((int)response.StatusCode, data);
            }
        }

        public static string Token() => (string)Send("POST", "/api/auth/login", "{\"mid\":1001,\"password\":\"" + Password + "\"}").Value["access_token"];

        // 태블릿이 적립 예정 포인트를 가져간다: 가져간 포인트, 없으면 0
        public static int ClaimEarn(string phone = "01099990000")
        {
            var result = Send("POST", "/tablet/earn", "{\"mid\":1001,\"phone_number\":\"" + phone + "\"}");
            // Any non-200 status yields 0, and Convert.ToInt32 accepts whichever numeric type the
            // serializer produced.
            return result.Key == 200 ? Convert.ToInt32(result.Value["point"]) : 0;
        }

        // 매장 설정을 데이터 파일의 값으로 되돌린다 (포인트, 고정 안함, 3%, 최소 1,000)
        public static void ResetShop()
        {
            string token = Token();
            Send("POST", "/api/set/earn-state", "{\"earn_state\":\"point\"}", token);
            Send("POST", "/api/set/fixing", "{\"fixing\":false,\"point\":0}", token);
            Send("POST", "/api/set/min-point", "{\"point\":1000}", token);
            Send("POST", "/api/set/earn-percent", "{\"percent\":3}", token);
        }

        public static Dictionary<string, object> My() => Send("GET", "/api/my", null, Token()).Value;
    }
}
