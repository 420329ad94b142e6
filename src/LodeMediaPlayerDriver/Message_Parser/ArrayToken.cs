/*
 * Token for an array segment, holding the text between the braces as cut out by MessageLexer.
 */
using System;

namespace LodeMediaPlayerDriver.Message_Parser
{
    public class ArrayToken : Token
    {
        public ArrayToken(String token) : base(token)
        {
            
        }

        public String toString()
        {
            return "ArrayToken [token="+token+"]";
        }
    }
}
