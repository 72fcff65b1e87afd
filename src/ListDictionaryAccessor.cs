/*
 * Maps names to consecutive positions, so each name's index is its place in the source list or its
 * order of addition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MfOaBoolExpParser
{
    class ListDictionaryAccessor
    {
        Dictionary<String, int> IndexByName { get; set; } = new Dictionary<string, int>();

        public ListDictionaryAccessor()
        {
        }

        public ListDictionaryAccessor(List<String> list)
        {
            for (var i = 0; i < list.Count; ++i) {
                // Dictionary.Add throws on a duplicate name, so the list must hold distinct names.
                IndexByName.Add(list.ElementAt(i), i);
            }
        }

        public void Add(String name)
        {
            IndexByName.Add(name, IndexByName.Count);
        }

        public int GetIndexByName(String name)
        {
            // A missing name leaves res at 0, the same as the first entry's index, so call
            // ContainsName first when absence matters.
            int res;
            IndexByName.TryGetValue(name, out res);
            return res;
        }

        public Boolean ContainsName(String name)
        {
            return IndexByName.ContainsKey(name);
        }
    }
}
