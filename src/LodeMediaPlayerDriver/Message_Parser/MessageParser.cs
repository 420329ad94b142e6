using System;
using System.Collections.Generic;
using System.Linq;

namespace LodeMediaPlayerDriver.Message_Parser
{
    /// <summary>
    /// MessageParser parses messages from Lode and turns them into
    /// simple data-types.
    /// </summary>
    public class MessageParser
    {
        private MessageLexer lexer;

        /// <summary>
        /// Each parser owns its own lexer, so a nested parser returned by nextAsArray advances
        /// independently of this one.
        /// </summary>
        public MessageParser(String s)
        {
            lexer = new MessageLexer(s);
        }

        /// <summary>
        /// Is there more data to be processed?
        /// </summary>
        public bool hasNext()
        {
            return lexer.hasNext();
        }

        /// <summary>
        /// The first token in the message should be the command
        /// </summary>
        public String command()
        {
            // Reads the first token. Any failure is rethrown with a fixed message, so the inner
            // exception is not kept.
            try
            {
                Token t = getNextToken();
                return t.getToken();
            }
            catch
            {
                throw new Exception("Error getting command");
            }
        }

        /// <summary>
        /// Returns next data token as a string
        /// </summary>
        public String nextAsString()
        {
            try
            {
                Token t = getNextToken();
                return t.getToken();
            }
            catch
            {
                throw new Exception("Error getting next string");
            }
        }

        /// <summary>
        /// Returns the next data token as an int
        /// </summary>
        public int nextAsInt()
        {
            try
            {
                Token t = getNextToken();
                // The text is parsed as uint, so negative text such as "-1" fails. A value above
                // int.MaxValue wraps negative in the unchecked cast, e.g. 4294967295 becomes -1.
                return (int)uint.Parse(t.getToken());
            }
            catch
            {
                throw new Exception("Error getting next int");
            }
        }

        /// <summary>
        /// Returns the next data token as an array (of any type). This is used when
        /// the message is of the form
        /// 
        /// ~command,result,{arr1,arr2,arr3,...}
        /// 
        /// You call 'nextAsArray' and it returns another message parser object which you
        /// can then use to fetch data from within the array
        /// </summary>
        public MessageParser nextAsArray()
        {
            try
            {
                Token t = getNextToken();
                // The array body, already stripped of its braces by the lexer, is tokenised again
                // as a fresh message.
                return new MessageParser(t.getToken());
            }
            catch
            {
                throw new Exception("Error getting next as array");
            }
        }

        /// <summary>
        /// Returns the next data token as an array string[]
        /// </summary>
        public String[] nextAsStringArray()
        {
            // An empty array yields an empty string[]. Every element comes back as raw text,
            // including any nested array.
            List<String> items = new List<String>();
            try
            {
                MessageParser mp = this.nextAsArray();
                while(mp.hasNext())
                {
                    items.Add(mp.nextAsString());
                }
                return items.ToArray();

            }
            catch
            {
                throw new Exception("Error getting next as string array");
            }
        }

        /// <summary>
        /// Internally we need to tokenize message strings into their individual tokens
        /// </summary>
        public Token getNextToken()
        {
            // Checked first so that an exhausted parser reports "No more tokens" rather than
            // taking the lexer's empty-token path.
            if (lexer.hasNext() == false)
            {
                throw new Exception("No more tokens");
            }
            try
            {
                return lexer.next();
            }
            catch
            {
                throw new Exception("Error getting next token");
            }

        }


    }
}
