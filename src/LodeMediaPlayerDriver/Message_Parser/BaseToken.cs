/*
 * Wraps a token string as a Token subclass whose toString returns it inside a "BaseToken [...]"
 * label.
 */
using Crestron.SimplSharp;

namespace LodeMediaPlayerDriver.Message_Parser
{
    public class BaseToken : Token
    {
        public BaseToken(string token) : base(token)
        {
        }

        public string toString()
        {
            return "BaseToken [token=" + token + "]";
        }
    }
}
