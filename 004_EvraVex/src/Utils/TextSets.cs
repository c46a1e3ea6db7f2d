/*
 * Word-match test for combo searches: the text is split on spaces and passes when it has no words,
 * or when any word is a substring of any entry.
 */
using System;
using System.Linq;

namespace EvraVex.Utils
{
    public static class TextSets
    {
        public static bool SubSet(this string txt, string[] superSet)
        {
            var subsets = txt.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return subsets.Length == 0 || subsets.Any(sub => superSet.Any(super => super.Contains(sub)));
        }
        public static bool SubSet(this string txt, string superSet) => txt.SubSet(superSet.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
    }
}
