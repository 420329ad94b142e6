/*
 * Turns each raw segment from MessageTokenizer into a typed token, stripping the separators and
 * quote marks that mark its kind.
 */
using System;

namespace LodeMediaPlayerDriver.Message_Parser
{
    /// <summary>
    /// A message lexer breaks a Lode message string into segments
    /// and returns these for parsing
    /// </summary>
    public class MessageLexer
    {
        private MessageTokenizer tokenizer;

        public MessageLexer(String s)
        {
            tokenizer = new MessageTokenizer(s);
        }

        public bool hasNext()
        {
            return tokenizer.hasNext();
        }

        public Token next()
        {
            String s = tokenizer.next();


            //tokenize...
            if(s != null)
            {
                // Order matters: quoted and array segments also begin with a comma, so testing ","
                // first would leave their quote marks or braces in the token.
                if (s.StartsWith("~"))
                {
                
                    return new CommandToken(s);
                }
                else if (s.StartsWith(",\"\""))
                {
                
                    // Drops the comma and two quote marks in front and two at the end, e.g.
                    // ,""abc"" (8 chars) gives Substring(3, 3), which is abc.
                    return new QuotedToken(s.Substring(3,s.Length - 5));
                }
                else if(s.StartsWith(",{"))
                {
                
                    // Drops ",{" and the final "}", e.g. ,{a,b} gives a,b, which nextAsArray
                    // parses again.
                    return new ArrayToken(s.Substring(2,s.Length-3));
                }
                else if (s.StartsWith(","))
                {
                
                    return new BaseToken(s.Substring(1));
                }
                else if (s.StartsWith("\"\""))
                {
                
                    return new BaseToken(s.Substring(2, s.Length - 4));
                }
                else
                {
                
                    return new BaseToken(s);
                }
            }
            // An exhausted tokenizer yields an empty base token rather than null.
            return new BaseToken("");

        }

    }
}
