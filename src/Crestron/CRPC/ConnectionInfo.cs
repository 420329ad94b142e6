/*
 * Holds one connection option as a type string plus a name-to-value map of parameters; the map
 * starts empty and can be replaced whole through its setter.
 */
using System;
using System.Collections.Generic;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    public class ConnectionInfo : IConnectionInfo
    {
        private string _type;
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private Dictionary<string, string> _connParams = new Dictionary<string, string>();
        public Dictionary<string, string> ConnectionParameters
        {
            get { return _connParams; }
            set { _connParams = value; }
        }

    }
}
