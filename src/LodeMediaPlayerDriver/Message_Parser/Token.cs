using System;

namespace LodeMediaPlayerDriver.Message_Parser
{
    /// <summary>
    /// Lode messages are broken into tokens for parsing by the MessageParser
    /// </summary>
    public class Token
    {
        /// <summary>
        /// Holds the segment text after the lexer has removed its delimiters. The subclasses only
        /// mark the token's kind.
        /// </summary>
        protected string token;

        public Token(String token)
        {
            init(token);
        }

        private void init(String token)
        {
            this.token = token;
        }

        public String getToken()
        {
            return this.token;
        }

        public override string ToString()
        {
            return this.token;
        }
    }
}
