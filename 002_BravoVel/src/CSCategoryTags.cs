/*
 * Fixed, shared list of category labels, starting with an all-categories entry.
 */
using System.Collections.Generic;

public class CSCategoryTags
{
    public static readonly List<string> categoryTags = new List<string>
    {
        "All Categories",
        "Real Disease",
        "Horror",
        "Sci-Fi",
        "Humour",
        "Fantasy",
        "Unusual"
    };
}
