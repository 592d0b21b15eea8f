/*
 * Immutable event data carrying a login's mid, access token and refresh token, plus an IsFixing
 * flag and an earn state that default to false and "point" when the caller omits them.
 */
using System;

namespace PointManagement
{
    public class LoginSuccessEventArgs : EventArgs
    {
        public string Mid { get; }
        public string AccessToken { get; }
        public string RefreshToken { get; }
        public bool IsFixing { get; }
        public string EarnState { get; }

        public LoginSuccessEventArgs(string mid, string accessToken, string refreshToken,
                                     bool isFixing = false, string earnState = "point")
        {
            Mid = mid;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            IsFixing = isFixing;
            EarnState = earnState; 
        }
    }
}
