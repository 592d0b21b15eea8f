/*
 * Checks Config's token helpers against hand-built three-part tokens whose middle segment carries
 * the given JSON. A token is expected to be valid only when its exp is at least an hour ahead,
 * wherever exp sits among the pairs.
 */
using System;
using System.Text;
using Xunit;

namespace PointManagement.Tests
{
    public class ConfigTests
    {
        private static string Token(string payloadJson)
        {
            // Standard base64 becomes the URL-safe form used in token segments by dropping '='
            // padding and swapping '+' and '/' for '-' and '_'.
            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(payloadJson)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return "eyJhbGciOiJIUzI1NiJ9." + payload + ".sig";
        }

        private static long In(int seconds) => DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds;

        // exp 가 마지막 쌍이어도 읽히고, 만료·1시간 미만·exp 없음·형식 오류는 무효
        [Fact]
        public void TokenValidityReadsExpiryWherever() 
        {
            Assert.True(Config.IsTokenValid(Token("{\"mid\":1001,\"exp\":" + In(86400) + "}")));
            Assert.True(Config.IsTokenValid(Token("{\"exp\":" + In(86400) + ",\"mid\":1001}")));
            // 1800 seconds is half an hour, which is below the one-hour margin, so even this
            // unexpired token must be rejected.
            Assert.False(Config.IsTokenValid(Token("{\"mid\":1001,\"exp\":" + In(1800) + "}")));
            Assert.False(Config.IsTokenValid(Token("{\"mid\":1001,\"exp\":" + In(-10) + "}")));
            Assert.False(Config.IsTokenValid(Token("{\"mid\":1001}")));
            Assert.False(Config.IsTokenValid("not-a-token"));
            Assert.True(Config.IsTokenRefreshNeeded(Token("{\"mid\":1001}")));
        }
    }
}
