/*
 * Plain data holder for one search criterion: an id, a title and its array of search terms, stored
 * as given.
 */
namespace LodeMediaPlayerDriver
{
    public class SearchCriteriaItem
    {
        public string id;
        public string title;
        public string[] searchTerms;

        public SearchCriteriaItem()
        {

        }

        public SearchCriteriaItem(string id, string title, string[] searchTerms)
        {
            this.id = id;
            this.title = title;
            this.searchTerms = searchTerms;

        }
    }
}
