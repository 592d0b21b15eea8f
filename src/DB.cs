namespace PointManagement
{
    class DB
    {
        /// <summary>
        /// Set only in the constructor; the properties expose no setters.
        /// </summary>
        private string server;
        private string port;
        private string databaseName;
        private string userId;
        private string password;

        public string Server { get => server;}
        public string Port { get => port;}
        public string DatabaseName { get => databaseName;}
        public string UserId { get => userId;}
        public string Password { get => password;}

        public DB(string _server, string _port, string _databaseName, string _userId, string _password)
        {
            server = _server;
            port = _port;
            databaseName = _databaseName;
            userId = _userId;
            password = _password;
        }

        /// <summary>
        /// DbConnectionStringBuilder quotes values, so a ';' or '=' inside any of them, such as a
        /// password, stays part of that value. A null field becomes an empty value.
        /// </summary>
        public string getDBConnection()
        {
            var builder = new System.Data.Common.DbConnectionStringBuilder();
            builder["Server"] = server ?? "";
            builder["Port"] = port ?? "";
            builder["Database"] = databaseName ?? "";
            builder["Uid"] = userId ?? "";
            builder["Pwd"] = password ?? "";
            return builder.ConnectionString + ";";
        }
    }
}
