/*
 * Holds the app's static settings and helpers: server base addresses built from one optional
 * environment variable, process-wide TLS and certificate-check setup, and small text files under
 * the roaming AppData folder for the login and a percent value. It also has a local JWT expiry
 * check and the per-user Windows Run-key entry for starting with Windows. Each save and get pair
 * rebuilds the same folder path from CONFIG_FOLDER, so the pair agrees only while that constant
 * and the file names stay in step. SaveAutoLogin and LoadAutoLogin wrap the credential pair, and
 * IsTokenRefreshNeeded negates IsTokenValid, which runs DecodeTokenPayload and then
 * ParseJsonToDictionary.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace PointManagement
{
    public static class Config
    {
        /// <summary>
        /// Folder name appended to the roaming ApplicationData path; every save and get method
        /// below builds its file path from it, so changing it leaves files already written under
        /// the old folder unread.
        /// </summary>
        public const string CONFIG_FOLDER = "RallazaApp";

        // 서버 주소 설정 (환경 변수 POINT_SERVER가 있으면 모든 서버 주소를 그 위에 만든다)
        private static string PointServer => string.IsNullOrEmpty(Environment.GetEnvironmentVariable("POINT_SERVER"))
            ? null : Environment.GetEnvironmentVariable("POINT_SERVER").TrimEnd('/');

        // API 설정
        public static string APIDomain => PointServer == null ? "https://api.example/api" : PointServer + "/api";

        // 포인트 서버 (승인/거절, 웹소켓)
        public static string PointServerDomain => PointServer ?? "https://pointserver.example:8081";

        // QR 서버
        public static string QRServerDomain => PointServer ?? "https://qr-server.example:8081";

        // 업데이트 확인 주소
        public static string UpdateURL => PointServer == null ? "https://update.example/ota/pos-windows" : PointServer + "/ota/pos-windows";

        /// <summary>
        /// The three-argument FromArgb leaves alpha at 255, and as an expression-bodied property a
        /// new Color value is produced on each read.
        /// </summary>
        public static System.Drawing.Color publicColor => System.Drawing.Color.FromArgb(52, 136, 206);

        // TLS 설정 메소드
        public static void ConfigureTls()
        {
            // One try wraps every step, so a failure in the reflection or in assigning the global
            // settings is only logged; an exception before the callback assignment also skips that
            // assignment.
            try
            {
                int protocolFlags = 0;
                Type securityType = typeof(System.Net.SecurityProtocolType);
                int tlsFlag = 0, tls11Flag = 0, tls12Flag = 0;
                
                // Enum members are matched by name rather than referenced, so a framework whose
                // SecurityProtocolType lacks Tls11 or Tls12 just leaves that flag at 0.
                foreach (var field in securityType.GetFields())
                {
                    // GetValue returns the boxed enum value, and unboxing it straight to int works
                    // because the enum's underlying type is int.
                    if (field.Name == "Tls") tlsFlag = (int)field.GetValue(null);
                    else if (field.Name == "Tls11") tls11Flag = (int)field.GetValue(null);
                    else if (field.Name == "Tls12") tls12Flag = (int)field.GetValue(null);
                }
                
                // The flags are OR-ed together; with the framework values 192, 768 and 3072 the
                // result is 4032, which enables all three protocols at once.
                protocolFlags = tlsFlag;
                if (tls11Flag > 0) protocolFlags |= tls11Flag;
                if (tls12Flag > 0) protocolFlags |= tls12Flag;
                
                // If no name matched, protocolFlags stays 0 and the existing global
                // SecurityProtocol is left untouched.
                if (protocolFlags > 0)
                {
                    // ServicePointManager settings are process-wide, so this applies to
                    // ServicePointManager-based connections opened after the call, not to a single
                    // client.
                    System.Net.ServicePointManager.SecurityProtocol = (System.Net.SecurityProtocolType)protocolFlags;
                    Console.WriteLine("TLS 보안 설정 완료: " + protocolFlags);
                }

                // 업데이트 다운로드를 위한 추가 설정
                System.Net.ServicePointManager.ServerCertificateValidationCallback = 
                    new System.Net.Security.RemoteCertificateValidationCallback(ValidateCertificate);
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; the caller gets no signal that TLS setup
                // failed.
                Console.WriteLine("TLS 설정 오류: " + ex.Message);
            }
        }
        
        // 인증서 유효성 검사 콜백 메소드
        private static bool ValidateCertificate(
            object sender, 
            System.Security.Cryptography.X509Certificates.X509Certificate cert, 
            System.Security.Cryptography.X509Certificates.X509Chain chain, 
            System.Net.Security.SslPolicyErrors errors)
        {
            // 인증서 오류가 있으면 거부
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        // 메모리 최적화
        public static void OptimizeMemory()
        {
            try
            {
                // 가비지 컬렉션 강제 수행
                System.GC.Collect();
            }
            catch { }
        }

        // 로그인 정보 저장
        public static bool SaveLoginCredential(string mid, string password, bool enableAutoLogin)
        {
            // Any I/O or protection error becomes a false return, so callers learn success or
            // failure but never the cause.
            try
            {
                // 설정 폴더 경로 확인
                string configFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    CONFIG_FOLDER);
                    
                // 설정 파일 경로
                string configFilePath = Path.Combine(configFolder, "login.txt");
                
                // 자동 로그인이 비활성화된 경우 파일 삭제
                if (!enableAutoLogin)
                {
                    // Disabling auto-login removes the whole file, so the stored mid is forgotten
                    // as well; true is returned even when no file existed.
                    if (File.Exists(configFilePath))
                    {
                        File.Delete(configFilePath);
                    }
                    return true;
                }
                
                // 폴더 존재 확인 및 생성
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }
                
                // 로그인 정보 파일에 저장
                string content = $"mid={mid}" + Environment.NewLine;
                // Only the password passes through ProtectCredential; the mid is written verbatim.
                content += $"password={ProtectCredential(password)}" + Environment.NewLine;
                // The disabled case has already returned above, so at this point the flag is
                // always true and this line always writes 1.
                content += $"isAutoLogin={(enableAutoLogin ? "1" : "0")}";
                
                // WriteAllText replaces the whole file, so no keys from an earlier save survive.
                File.WriteAllText(configFilePath, content);
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        // 저장된 로그인 정보 가져오기
        public static bool GetLoginCredential(out string mid, out string password, out bool isAutoLogin)
        {
            // The out values are set before the try so every return path, including the catch,
            // hands back null, null and false unless the file supplies values.
            mid = null;
            password = null;
            isAutoLogin = false;
            
            try
            {
                // 설정 파일 경로
                string configFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    CONFIG_FOLDER);
                    
                string configFilePath = Path.Combine(configFolder, "login.txt");
                
                if (!File.Exists(configFilePath))
                {
                    return false;
                }
                
                string[] lines = File.ReadAllLines(configFilePath);
                
                foreach (string line in lines)
                {
                    // Splitting at the first '=' only keeps any later '=' in the value, which
                    // matters because the Base64 password can end in '=' padding.
                    string[] parts = line.Split(new char[] { '=' }, 2);
                    if (parts.Length == 2)
                    {
                        string key = parts[0].Trim();
                        // Both sides are trimmed, so leading or trailing spaces of a stored mid
                        // are lost on read.
                        string value = parts[1].Trim();
                        
                        // Unknown keys and lines without '=' are ignored, and a repeated key
                        // overwrites the earlier one.
                        if (key == "mid")
                        {
                            mid = value;
                        }
                        else if (key == "password")
                        {
                            password = UnprotectCredential(value);
                        }
                        else if (key == "isAutoLogin")
                        {
                            // Only the exact text 1 counts as enabled; any other value leaves
                            // isAutoLogin false.
                            isAutoLogin = (value == "1");
                        }
                    }
                }
                
                // Success needs all three, so a file with isAutoLogin=0 still fills mid and
                // password in the out values but returns false.
                return !string.IsNullOrEmpty(mid) && !string.IsNullOrEmpty(password) && isAutoLogin;
            }
            catch
            {
                return false;
            }
        }
        
        // 현재 Windows 사용자 계정에 묶인 형태로 비밀번호 보호
        internal static string ProtectCredential(string value)
        {
            // Null or empty passes through unchanged, so an empty password is stored as an empty
            // value and later fails the IsNullOrEmpty check in GetLoginCredential.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            byte[] data = System.Text.Encoding.UTF8.GetBytes(value);
            // The same file copied to another Windows account cannot be unprotected there, and no
            // extra entropy is supplied, so only the account scope binds the data.
            byte[] protectedData = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
            // Base64 keeps the binary ciphertext on a single line of the key=value text file.
            return Convert.ToBase64String(protectedData);
        }

        // 보호된 비밀번호 복원 (이전 형식으로 저장된 값은 그대로 사용)
        internal static string UnprotectCredential(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            try
            {
                // A value that is not Base64 throws FormatException, and Base64 that is not data
                // protected for this user throws CryptographicException; for example, a plain
                // password that happens to be valid Base64 reaches Unprotect, fails there, and is
                // still returned as stored.
                byte[] protectedData = Convert.FromBase64String(value);
                byte[] data = ProtectedData.Unprotect(protectedData, null, DataProtectionScope.CurrentUser);
                return System.Text.Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return value;
            }
            catch (CryptographicException)
            {
                return value;
            }
        }
        
        // 퍼센트 설정 저장
        public static bool SavePercentSetting(int percent)
        {
            try
            {
                string configFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    CONFIG_FOLDER);
                    
                string configFilePath = Path.Combine(configFolder, "percent.txt");
                
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }
                
                // Written as plain decimal text with no range check, so any int, including a
                // negative one, is accepted.
                File.WriteAllText(configFilePath, percent.ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        // 퍼센트 설정 가져오기
        public static bool GetPercentSetting(out int percent)
        {
            // Zero is the value callers see whenever false is returned.
            percent = 0;
            try
            {
                string configFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    CONFIG_FOLDER);
                    
                string configFilePath = Path.Combine(configFolder, "percent.txt");
                
                if (!File.Exists(configFilePath))
                {
                    return false;
                }
                
                string content = File.ReadAllText(configFilePath);
                // int.TryParse allows surrounding whitespace but not a fraction, so a file holding
                // 12.5 returns false and leaves percent at 0.
                return int.TryParse(content, out percent);
            }
            catch
            {
                return false;
            }
        }
        
        // 자동 로그인 저장
        public static void SaveAutoLogin(string mid, string password, bool enable)
        {
            // The success flag from SaveLoginCredential is discarded here.
            SaveLoginCredential(mid, password, enable);
        }
        
        // 자동 로그인 정보 불러오기
        public static bool LoadAutoLogin(out string mid, out string password)
        {
            bool isAutoLogin;
            // GetLoginCredential already returns false unless isAutoLogin is set, so the extra
            // check never changes the result.
            return GetLoginCredential(out mid, out password, out isAutoLogin) && isAutoLogin;
        }
        
        // 토큰 유효성 검사
        public static bool IsTokenValid(string accessToken)
        {
            try
            {
                if (string.IsNullOrEmpty(accessToken))
                {
                    Console.WriteLine("토큰이 없습니다.");
                    return false;
                }
                
                // JWT 형식 검사 (header.payload.signature)
                var parts = accessToken.Split('.');
                // Only the segment count is tested; the signature segment is never examined, and
                // only the payload is decoded.
                if (parts.Length != 3)
                {
                    Console.WriteLine("토큰 형식이 올바르지 않습니다.");
                    return false;
                }
                
                // 페이로드(Claims) 디코딩
                var claimsDict = DecodeTokenPayload(parts[1]);
                
                // 토큰 만료 시간(exp) 검사
                if (claimsDict.ContainsKey("exp"))
                {
                    // ParseJsonToDictionary stores an integer exp as long; a non-numeric exp
                    // string makes Convert.ToInt64 throw, and the outer catch turns that into
                    // false.
                    long expTimestamp = Convert.ToInt64(claimsDict["exp"]);
                    long currentTimestamp = GetCurrentUnixTimestamp();
                    
                    // 만료된 경우 false 반환
                    if (expTimestamp < currentTimestamp)
                    {
                        Console.WriteLine("토큰이 만료되었습니다.");
                        return false;
                    }
                    
                    // 만료 1시간 전이면 갱신 필요
                    if (expTimestamp - currentTimestamp < 3600) // 1시간 = 3600초
                    {
                        Console.WriteLine("토큰 만료 시간이 1시간 미만으로 남았습니다.");
                        return false;
                    }
                    
                    // Valid means at least 3600 seconds remain: with now at 1,000,000, an exp of
                    // 1,003,600 returns true while 1,003,599 returns false although the token has
                    // not expired yet.
                    return true;
                }
                
                Console.WriteLine("토큰에 만료 시간이 없습니다.");
                // A token without exp is treated as invalid rather than as non-expiring.
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"토큰 유효성 검사 중 오류 발생: {ex.Message}");
                return false;
            }
        }
        
        // 토큰 갱신 여부 확인 - 만료 1시간 전이면 갱신 필요
        public static bool IsTokenRefreshNeeded(string accessToken)
        {
            // IsTokenValid also fails for missing, malformed, undecodable and near-expiry tokens,
            // so every one of these reports that a refresh is needed.
            return !IsTokenValid(accessToken);
        }
        
        // 현재 유닉스 타임스탬프 얻기
        private static long GetCurrentUnixTimestamp()
        {
            // The cast truncates to whole seconds, the same integer unit that exp uses.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
        
        // JWT 페이로드 디코딩
        private static System.Collections.Generic.Dictionary<string, object> DecodeTokenPayload(string payload)
        {
            try
            {
                // URL-safe Base64를 표준 Base64로 변환
                var paddedPayload = payload.Replace('-', '+').Replace('_', '/');
                
                // Base64 패딩 추가
                switch (paddedPayload.Length % 4)
                {
                    // A length mod 4 of 2 or 3 needs two or one '=' respectively, 0 needs none,
                    // and 1 is never valid Base64, so FromBase64String throws and the catch
                    // returns an empty dictionary.
                    case 2: paddedPayload += "=="; break;
                    case 3: paddedPayload += "="; break;
                }
                
                byte[] bytes = Convert.FromBase64String(paddedPayload);
                string jsonPayload = System.Text.Encoding.UTF8.GetString(bytes);
                
                return ParseJsonToDictionary(jsonPayload);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"토큰 페이로드 디코딩 중 오류 발생: {ex.Message}");
                // Returning an empty dictionary rather than null keeps the ContainsKey call in
                // IsTokenValid from throwing.
                return new System.Collections.Generic.Dictionary<string, object>();
            }
        }
        
        // JSON 문자열을 Dictionary로 변환 (간단한 형태만)
        private static System.Collections.Generic.Dictionary<string, object> ParseJsonToDictionary(string json)
        {
            // The result is filled in place, so an exception partway through still returns the
            // pairs stored before it.
            var result = new System.Collections.Generic.Dictionary<string, object>();
            
            try
            {
                json = json.Trim();
                // Text not wrapped in braces after trimming yields an empty dictionary.
                if (json.StartsWith("{") && json.EndsWith("}"))
                {
                    // 닫는 중괄호는 남겨 두어 마지막 쌍도 '}'에서 저장되게 한다
                    json = json.Substring(1, json.Length - 1);
                    
                    // The scan is a small state machine: inString and escapeNext track quoting,
                    // isReadingKey picks which buffer receives the next character.
                    bool inString = false;
                    bool escapeNext = false;
                    System.Text.StringBuilder key = new System.Text.StringBuilder();
                    System.Text.StringBuilder value = new System.Text.StringBuilder();
                    bool isReadingKey = true;
                    
                    foreach (char c in json)
                    {
                        // An escaped character is copied without its backslash, so an escaped
                        // quote becomes a plain quote and an escaped n becomes the letter n.
                        if (escapeNext)
                        {
                            if (isReadingKey) key.Append(c);
                            else value.Append(c);
                            escapeNext = false;
                            continue;
                        }
                        
                        if (c == '\\')
                        {
                            escapeNext = true;
                            continue;
                        }
                        
                        // Quote characters only toggle inString and are dropped, so a quoted "5"
                        // is stored as a long exactly like an unquoted 5.
                        if (c == '"')
                        {
                            inString = !inString;
                            continue;
                        }
                        
                        // A colon outside quotes switches to the value buffer; further colons
                        // outside quotes change nothing.
                        if (!inString && c == ':')
                        {
                            isReadingKey = false;
                            continue;
                        }
                        
                        // Each pair is stored at its ',' or, for the last pair, at the closing
                        // brace, which was kept at the start.
                        if (!inString && (c == ',' || c == '}'))
                        {
                            // 키-값 쌍 처리
                            string k = key.ToString().Trim().Trim('"');
                            string v = value.ToString().Trim().Trim('"');
                            
                            // 숫자인지 확인
                            long numValue;
                            // Types are tried in order long, then true or false in any letter
                            // case, then string; for example exp 12345, admin TRUE and name a give
                            // a long, the boolean true and the string a.
                            if (long.TryParse(v, out numValue))
                            {
                                // The indexer overwrites, so with a duplicate key the last
                                // occurrence wins.
                                result[k] = numValue;
                            }
                            // 불리언인지 확인
                            else if (v.ToLower() == "true") 
                            {
                                result[k] = true;
                            }
                            else if (v.ToLower() == "false")
                            {
                                result[k] = false;
                            }
                            // 문자열로 처리
                            else
                            {
                                result[k] = v;
                            }
                            
                            // Both buffers and the key flag are reset so the next pair starts
                            // clean.
                            key.Clear();
                            value.Clear();
                            isReadingKey = true;
                            continue;
                        }
                        
                        // Whitespace outside strings is appended too and removed by the Trim calls
                        // when the pair is stored.
                        if (isReadingKey)
                        {
                            key.Append(c);
                        }
                        else
                        {
                            value.Append(c);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"JSON 파싱 중 오류 발생: {ex.Message}");
            }
            
            return result;
        }

        // 윈도우 시작 프로그램에 등록 (레지스트리 Run 키 사용)
        public static bool SetStartWithWindows(bool enable)
        {
            try
            {
                // This value name must match the one in IsStartWithWindowsEnabled for the check to
                // see the entry.
                string appName = "PointManagement";
                // The current executable path is stored, so if the program moves, the entry keeps
                // the old path until it is enabled again.
                string appPath = System.Windows.Forms.Application.ExecutablePath;
                string regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                
                // The key is under HKEY_CURRENT_USER, so the setting affects only the current
                // Windows user.
                using (Microsoft.Win32.RegistryKey key = 
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath, true))
                {
                    // OpenSubKey returns null when the Run key does not exist, which is reported
                    // as failure here.
                    if (key != null)
                    {
                        if (enable)
                        {
                            // SetValue overwrites an existing value of the same name, so enabling
                            // twice still leaves one entry.
                            key.SetValue(appName, appPath);
                            Console.WriteLine("윈도우 시작 프로그램에 등록됨: " + appPath);
                            return true;
                        }
                        else
                        {
                            // 키가 존재하는지 확인
                            if (key.GetValue(appName) != null)
                            {
                                // Checking first avoids DeleteValue's exception for a missing
                                // value, so disabling an absent entry still returns true.
                                key.DeleteValue(appName);
                                Console.WriteLine("윈도우 시작 프로그램에서 제거됨");
                            }
                            return true;
                        }
                    }
                    else
                    {
                        Console.WriteLine("레지스트리 키에 접근할 수 없습니다.");
                        return false;
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // This catch must stay ahead of the general one, since UnauthorizedAccessException
                // is also an Exception.
                Console.WriteLine("레지스트리 접근 권한이 없습니다: " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("윈도우 시작 프로그램 설정 중 오류: " + ex.Message);
                return false;
            }
        }

        // 윈도우 시작 프로그램 등록 확인
        public static bool IsStartWithWindowsEnabled()
        {
            try
            {
                string appName = "PointManagement";
                string regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                
                using (Microsoft.Win32.RegistryKey key = 
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath, false))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(appName);
                        // An empty string value counts as disabled, and the stored path is not
                        // compared with the current executable.
                        return value != null && !string.IsNullOrEmpty(value.ToString());
                    }
                }
                
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("윈도우 시작 프로그램 상태 확인 중 오류: " + ex.Message);
                return false;
            }
        }

        // 시작 프로그램 설정 토글 및 UI 피드백
        public static bool ToggleStartWithWindows(bool enable, bool showMessage = true, bool showSuccessMessage = true)
        {
            try
            {
                bool result = SetStartWithWindows(enable);
                
                // showSuccessMessage only suppresses the success box; failures are still shown
                // whenever showMessage is true.
                if (result && showMessage && showSuccessMessage)
                {
                    // 성공 메시지를 표시하는 옵션
                    System.Windows.Forms.MessageBox.Show(
                        enable ? "윈도우 시작 시 자동 실행이 설정되었습니다." : "윈도우 시작 시 자동 실행이 해제되었습니다.",
                        "알림",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Information);
                }
                else if (!result && showMessage)
                {
                    // 실패 메시지 표시
                    System.Windows.Forms.MessageBox.Show(
                        (enable ? "윈도우 시작 프로그램 설정에 실패했습니다." : "윈도우 시작 프로그램 해제에 실패했습니다.") +
                        "\n관리자 권한으로 실행해주세요.",
                        "오류",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                }
                
                return result;
            }
            catch (Exception ex)
            {
                // SetStartWithWindows catches every exception itself, so this catch is reached
                // only when showing a message box throws.
                Console.WriteLine("윈도우 시작 프로그램 토글 중 오류: " + ex.Message);
                
                if (showMessage)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "윈도우 시작 프로그램 설정 중 오류가 발생했습니다: " + ex.Message,
                        "오류",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
                
                return false;
            }
        }
    }
}
