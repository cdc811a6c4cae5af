/*
 * Signs the user in against a remote login service and keeps the resulting account level for the
 * rest of the program. UAC is a static facade over one shared UAC_Interface: it forwards Login,
 * AuthenticateStoredCredentials and Logout, then raises LoggedIn or LoggedOut. UAC_Interface posts
 * the credentials, parses the JSON reply into LoginResponse, turns group memberships into
 * UserLevel flags and stores an encrypted copy of the highest level. That copy, together with
 * Username and EncryptedPassword, lets a later AuthenticateStoredCredentials grant paid levels
 * offline when the server gives no answer.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System.Security.Cryptography;
using ODIF;


namespace DorbeZa
{
    internal class UAC_Interface
    {
        internal LoginResponse loginResponse { get; private set; }
        internal UserLevel userLevel { get; private set; }
        internal string Username { get; private set; }
        internal string Password { get; private set; }
        /// <summary>
        /// Holds the name of the highest level, AES-encrypted with the plain password as key, for
        /// the offline check in AuthenticateStoredCredentials.
        /// </summary>
        internal string HashGroup {get; private set; }

        internal UAC_Interface()
        {
            loginResponse = new LoginResponse();
            userLevel = UserLevel.Guest;
        }

        internal AuthenticationResponse Login(string username, string password)
        {
            AuthenticationResponse retVal = AuthenticationResponse.None;

            try
            {
                using (WebClient wb = new WebClient())
                {
                    // Sends function=login with the plain username and password as a form POST to
                    // the address that Global.ServerUrl returns.
                    string url = Global.ServerUrl("https://device-remap.example/CloudInterface/core.php");
                    NameValueCollection values = new NameValueCollection
                    {
                        { "function", "login" },
                        { "username", username },
                        { "password", password }
                    };

                    byte[] response = wb.UploadValues(url, values);
                    string responseInString = Encoding.Default.GetString(response);
                    // The reply bytes are decoded with the system default encoding before Json.NET
                    // maps them to LoginResponse; a reply of JSON null leaves loginResponse null.
                    loginResponse = JsonConvert.DeserializeObject<LoginResponse>(responseInString);
                }

                // If loginResponse is null, reading resultMessage here throws, and the catch below
                // turns that into ServerError.
                if (loginResponse.resultMessage == "success")
                {
                    retVal |= AuthenticationResponse.Success;
                    // Group keys in userInfo.groups add levels on top of Registered; for example,
                    // groups with keys "11" and "8" give Registered|Premium|Dev.
                    userLevel |= UserLevel.Registered;
                    if (loginResponse.userInfo.groups.ContainsKey("11"))
                        userLevel |= UserLevel.Premium;
                    if (loginResponse.userInfo.groups.ContainsKey("14"))
                        userLevel |= UserLevel.Elite;
                    if (loginResponse.userInfo.groups.ContainsKey("8"))
                        userLevel |= UserLevel.Dev;
                    // UAC.HighestUserLevel reads the static UAC instance rather than this one, so
                    // the hash matches this login only when the call comes through UAC; for the
                    // example above it encrypts "Dev". The success path returns before the log
                    // line below.
                    HashGroup = Crypto.EncryptStringAES(UAC.HighestUserLevel().ToString(), password);
                    Username = username;
                    Password = password;
                    return retVal;
                }
                if (loginResponse.resultMessage == "invalid password")
                    retVal |= AuthenticationResponse.InvalidPass;
                else if (loginResponse.resultMessage == "invalid user")
                    retVal |= AuthenticationResponse.InvalidUser;
                else
                    retVal |= AuthenticationResponse.Unknown;
            }
            catch
            {
                // Network, HTTP and parse failures, and any exception above, end up here;
                // loginResponse keeps whatever it held before the call.
                retVal |= AuthenticationResponse.ServerError;
            }
            // Replaced so the log line can read resultMessage; a null message concatenates as
            // empty text.
            if (loginResponse == null)
                loginResponse = new LoginResponse();
            ErrorHandling.LogInfo(this, new Info("User login attempt: " + loginResponse.resultMessage + " " + retVal.ToString()));
            return retVal;
        }

        internal AuthenticationResponse AuthenticateStoredCredentials(string username, string password, string hash)
        {
            AuthenticationResponse retVal = AuthenticationResponse.None;
            try
            {
                string pass = Crypto.DecryptStringAES(password, "STORED_PASSWORD_KEY_PLACEHOLDER");
                retVal = Login(username, pass);
                // A normal online login wins, and the offline path below is tried only when it
                // failed.
                if (retVal.HasFlag(AuthenticationResponse.Success))
                    return retVal;
                // Offline access is never granted when the server rejected the user or the
                // password, only on failures such as ServerError or Unknown.
                if (!retVal.HasFlag(AuthenticationResponse.InvalidUser) && !retVal.HasFlag(AuthenticationResponse.InvalidPass) && !retVal.HasFlag(AuthenticationResponse.Locked))
                {
                    // Decrypting the hash with the recovered password yields the level name that
                    // Login stored. Only Premium, Elite and Dev add Success|Offline beside the
                    // failure flag, giving for example ServerError|Success|Offline with Premium;
                    // Registered or Guest match nothing and stay failures.
                    if (Crypto.DecryptStringAES(hash, pass) == "Premium")
                    {
                        retVal |= (AuthenticationResponse.Success | AuthenticationResponse.Offline);
                        userLevel |= UserLevel.Premium;
                    }
                    if (Crypto.DecryptStringAES(hash, pass) == "Elite")
                    {
                        retVal |= (AuthenticationResponse.Success | AuthenticationResponse.Offline);
                        userLevel |= UserLevel.Elite;
                    }
                    if (Crypto.DecryptStringAES(hash, pass) == "Dev")
                    {
                        retVal |= (AuthenticationResponse.Success | AuthenticationResponse.Offline);
                        userLevel |= UserLevel.Dev;
                    }
                }
            }
            catch
            {
                // A failed decrypt of the password or the hash ends here as Unknown, keeping any
                // flags already set.
                retVal |= AuthenticationResponse.Unknown;
            }
            ErrorHandling.LogInfo(this, new Info("Cached login attempt: " + retVal.ToString()));
            return retVal;
        }

        /// <summary>
        /// Clears only the server reply and the level; Username, Password and HashGroup keep their
        /// values, so EncryptedPassword and Hash still return them.
        /// </summary>
        internal bool Logout()
        {
            loginResponse = new LoginResponse();
            userLevel = UserLevel.Guest;
            return true;
        }
    }

    public static class UAC
    {
        private static UAC_Interface dataStore = new UAC_Interface();
        /// <summary>
        /// Both events pass the current LoginResponse as sender, so subscribers have to cast it.
        /// </summary>
        public static event EventHandler LoggedIn = null;
        public static event EventHandler LoggedOut = null;

        public static AuthenticationResponse Login(string username, string password)
        {
            AuthenticationResponse retVal = dataStore.Login(username, password);
            if(retVal.HasFlag(AuthenticationResponse.Success))
                if (LoggedIn != null)
                    LoggedIn(dataStore.loginResponse, new EventArgs());
            return retVal;
        }

        public static AuthenticationResponse AuthenticateStoredCredentials(string username, string password, string hash)
        {
            AuthenticationResponse retVal = dataStore.AuthenticateStoredCredentials(username, password, hash);
            if (retVal.HasFlag(AuthenticationResponse.Success))
                if (LoggedIn != null)
                    LoggedIn(dataStore.loginResponse, new EventArgs());
            return retVal;
        }

        public static bool Logout()
        {
            bool retVal = dataStore.Logout();
            // Logout always returns true, so LoggedOut fires whenever it has subscribers.
            if(retVal == true)
                if (LoggedOut != null)
                    LoggedOut(dataStore.loginResponse, new EventArgs());
            return retVal;
        }

        public static UserLevel GetUserLevel()
        {
            return dataStore.userLevel;
        }
        /// <summary>
        /// Checks the flags from highest to lowest and returns the first one set; for example,
        /// Registered|Premium|Dev gives Dev, and its ToString is what Login encrypts into
        /// HashGroup.
        /// </summary>
        public static UserLevel HighestUserLevel()
        {
            if (dataStore.userLevel.HasFlag(UserLevel.Dev))
                return UserLevel.Dev;
            else if (dataStore.userLevel.HasFlag(UserLevel.Mod))
                return UserLevel.Mod;
            else if (dataStore.userLevel.HasFlag(UserLevel.Staff))
                return UserLevel.Staff;
            else if (dataStore.userLevel.HasFlag(UserLevel.Elite))
                return UserLevel.Elite;
            else if (dataStore.userLevel.HasFlag(UserLevel.Premium))
                return UserLevel.Premium;
            else if (dataStore.userLevel.HasFlag(UserLevel.Registered))
                return UserLevel.Registered;
            else
                return UserLevel.Guest;
        }

        /// <summary>
        /// Returns the stored password encrypted with the same fixed key that
        /// AuthenticateStoredCredentials decrypts with, or null when no password is held.
        /// </summary>
        public static string EncryptedPassword()
        {
            if (!string.IsNullOrWhiteSpace(dataStore.Password))
                return Crypto.EncryptStringAES(dataStore.Password, "STORED_PASSWORD_KEY_PLACEHOLDER");
            else
                return null;
        }

        public static string Hash()
        {
            return dataStore.HashGroup;
        }
        public static string Username()
        {
            return dataStore.Username;
        }
        public static string ResponseMessage()
        {
            return dataStore.loginResponse.resultMessage;
        }
    }

    /// <summary>
    /// Params, UserInfo and LoginResponse mirror the JSON reply for Json.NET, with property names
    /// matching the reply's keys.
    /// </summary>
    public class Params
    {
        public string admin_style { get; set; }
        public string admin_language { get; set; }
        public string language { get; set; }
        public string editor { get; set; }
        public string helpsite { get; set; }
        public string timezone { get; set; }
    }

    public class UserInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string password_clear { get; set; }
        public string block { get; set; }
        public string sendEmail { get; set; }
        public string registerDate { get; set; }
        public string lastvisitDate { get; set; }
        public string activation { get; set; }
        public Params @params { get; set; }
        /// <summary>
        /// Keys are group identifiers; Login only tests whether particular keys are present and
        /// never reads the values.
        /// </summary>
        public Dictionary<string, string> groups { get; set; }
        public int guest { get; set; }
        public string lastResetTime { get; set; }
        public string resetCount { get; set; }
        public string requireReset { get; set; }
        public int aid { get; set; }
        public string otpKey { get; set; }
        public string otep { get; set; }
    }

    public class LoginResponse
    {
        public string resultMessage { get; set; }
        public string token { get; set; }
        public string session { get; set; }
        public UserInfo userInfo { get; set; }
    }
}
