/*
 * Holds the connection settings and command text for a database step, along with its outcome. Each
 * setting's setter hands the new value to the inherited AddParam before storing it, while Result
 * is stored without that call and supplies the object's text form.
 */
using RPA.Core;

namespace AgentCore.Components
{
    public class DataBase : Component
    {
        private string _userName;
        private string _password;
        private string _command;
        private object _result;

        public string UserName
        {
            get { return _userName; }
            set { AddParam(value); _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { AddParam(value); _password = value; }
        }

        public string Command
        {
            get { return _command; }
            set { AddParam(value); _command = value; }
        }
        public object Result
        {
            get { return _result; }
            set { _result = value; }
        }

        private string _server;
        public string Server
        {
            get { return _server; }
            set { AddParam(value); _server = value; }
        }

        private string _database;
        public string Database
        {
            get { return _database; }
            set { AddParam(value); _database = value; }
        }

        private string _port;
        public string Port
        {
            get { return _port; }
            set { AddParam(value); _port = value; }
        }

        /// <summary>
        /// Starts at 600 when never set, and this initial value does not pass through AddParam.
        /// </summary>
        private int _timeOut = 600;
        public int Timeout
        {
            get { return _timeOut; }
            set { AddParam(value); _timeOut = value; }
        }
        public override string ToString()
        {
            // Result must be assigned first, because calling ToString while it is null throws
            // NullReferenceException.
            return Result.ToString();
        }

    }
}
