/*
 * Stores titles in a list, so Count equals the number of Put calls, with duplicate and null titles
 * kept.
 */
using System.Collections.Generic;

namespace Library
{
    public class Shelf
    {
        private readonly List<string> _books = new List<string>();

        public int Count
        {
            get { return _books.Count; }
        }

        public void Put(string title)
        {
            _books.Add(title);
        }
    }
}
