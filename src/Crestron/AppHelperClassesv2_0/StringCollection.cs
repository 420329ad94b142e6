/*
 * Holds a resizable array of strings that starts as empty strings and raises
 * StringCollectionModified after each write through the indexer. ArraySize swaps in a new array,
 * copying the leading entries. AllElements returns the array itself, so writes through it and
 * resizing raise no event.
 */
using System;

namespace Crestron.AppHelperClassesv2_0
{
    public class StringCollection
    {
        public event StringCollectionModifiedDelegate StringCollectionModified;
        string[] myStrings;

        public StringCollection(int numItems)
        {
            myStrings = new string[numItems];

            for (int i = 0; i < numItems; i++)
            {
                myStrings[i] = string.Empty;
            }
        }


        public string this[int index]
        {
            get
            {
                return myStrings[index];
            }
            set
            {
                myStrings[index] = value;

                // With no handler attached the call is skipped; the event also fires when the new
                // value equals the old one.
                if (StringCollectionModified != null)
                {
                    StringCollectionModified(this, new EventArgs());
                }
            }
        }

        public string[] AllElements
        {
            get
            { return myStrings; }
        }

        public int ArraySize
        {
            get
            { return myStrings.Length; }
            set
            {
                int i = 0;
                string[] tempStrings = new string[value];
                // Shrinking keeps the first entries, so going from 5 to 3 keeps indexes 0 to 2 and
                // drops 3 and 4.
                if (myStrings.Length > value)
                {
                    for (i = 0; i < value; i++)
                    {
                        tempStrings[i] = myStrings[i];
                    }
                }
                else
                {
                    //**********************************
                    // The new array is bigger than the old array
                    //**********************************


                    for (i = 0; i < myStrings.Length; i++)
                    {
                        tempStrings[i] = myStrings[i];
                    }

                    //***************
                    // Initialize the rest of the values in the new array
                    //***************

                    for (i = myStrings.Length; i < value; i++)
                    {
                        // Growing from 3 to 5 copies indexes 0 to 2 and sets 3 and 4 to empty, so
                        // no slot is null; an equal size only copies.
                        tempStrings[i] = string.Empty;
                    }

                }

                myStrings = tempStrings;
            }
        }



    }

    public delegate void StringCollectionModifiedDelegate(object obj, EventArgs e);

}
