/*
 * Holds the search criteria list from a ~SEARCHCRITERIA reply, one item per name, display text and
 * options triple.
 */
using System;

namespace LodeMediaPlayerDriver
{
	public class SearchCriteriaEventArgs : EventArgs
	{
        public SearchCriteriaItem[] items; 
		
		public SearchCriteriaEventArgs() : base()
		{
            
		}

        public SearchCriteriaEventArgs(SearchCriteriaItem[] items)
        {
            this.items = items;
        }

        public ushort size()
        {
            // Needs items to be set, as the parameterless constructor leaves it null; the length
            // is cast to ushort.
            return (ushort) this.items.Length;
        }
	}
}
