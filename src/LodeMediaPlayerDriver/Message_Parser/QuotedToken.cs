using System;

namespace LodeMediaPlayerDriver.Message_Parser
{
    /// <summary>
    /// A token of a quoted string value
    /// </summary>
    public class QuotedToken : Token
    {
        public QuotedToken(String token) : base(token)
        {
            
        }

        /// <summary>
        /// Lower-case toString does not override object.ToString, so string conversion still yields
        /// the bare text.
        /// </summary>
        public string toString()
        {
            return "QuotedToken [token="+token+"]";
        }
    }
}
