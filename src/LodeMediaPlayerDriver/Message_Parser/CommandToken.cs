/*
 * Token subclass for command text; toString returns the held token inside a "CommandToken [...]"
 * label.
 */
using Crestron.SimplSharp;

namespace LodeMediaPlayerDriver.Message_Parser
{
    public class CommandToken : Token
    {
        public CommandToken(string token) : base(token)
        {
        }

        public new string toString()
        {
            return "CommandToken [token=" + token + "]";
        }
    }
}
