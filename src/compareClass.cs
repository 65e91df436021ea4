/*
 * Provides IComparer<ProgramNode> sort orders by field. Classes ending in As sort ascending, and
 * those ending in De sort descending by passing the same two values in reverse order. Numeric
 * fields are parsed to int before comparing, so counts order by value. Text fields go straight to
 * CaseInsensitiveComparer, which ignores case under the current culture. The classes hold no state
 * and build a new comparer on every call.
 */
using System;
using System.Collections.Generic;

// 並び換え方法を実現するクラスを定義する
public class CompareNumberAs : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        // Parsing makes "9" sort before "10", which a text comparison would reverse. A null number
        // parses to 0, while empty or non-numeric text throws FormatException and stops the sort.
        return new System.Collections.CaseInsensitiveComparer().Compare(Convert.ToInt32(x.number), Convert.ToInt32(y.number));
    }
}
public class CompareNumberDe : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        // With the arguments swapped, 9 and 10 give a positive result, so 10 comes first.
        return new System.Collections.CaseInsensitiveComparer().Compare(Convert.ToInt32(y.number), Convert.ToInt32(x.number));
    }
}
public class CompareTitleAs : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        // Titles that differ only in case compare equal, so the sorting algorithm decides their
        // relative order.
        return new System.Collections.CaseInsensitiveComparer().Compare(x.title, y.title);
    }
}
public class CompareTitleDe : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        return new System.Collections.CaseInsensitiveComparer().Compare(y.title, x.title);
    }
}
public class CompareAuthorAs : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        return new System.Collections.CaseInsensitiveComparer().Compare(x.AuthorName, y.AuthorName);
    }
}
public class CompareAuthorDe : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        return new System.Collections.CaseInsensitiveComparer().Compare(y.AuthorName, x.AuthorName);
    }
}

public class CompareTimeAs : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        // updateTime is compared as text, character by character, so "9:00" sorts after "10:00".
        return new System.Collections.CaseInsensitiveComparer().Compare(x.updateTime, y.updateTime);
    }
}
public class CompareTimeDe : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        return new System.Collections.CaseInsensitiveComparer().Compare(y.updateTime, x.updateTime);
    }
}
public class CompareSiteAs : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        return new System.Collections.CaseInsensitiveComparer().Compare(x.server, y.server);
    }
}
public class CompareSiteDe : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        return new System.Collections.CaseInsensitiveComparer().Compare(y.server, x.server);
    }
}
public class CompareTUserAs : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        int a;
        int b;
        // Empty text counts as 0 instead of throwing, and null also becomes 0 through
        // Convert.ToInt32. Other non-numeric text still throws.
        if (x.TotalUserNum == "") a = 0; else a = Convert.ToInt32(x.TotalUserNum);
        if (y.TotalUserNum == "") b = 0; else b = Convert.ToInt32(y.TotalUserNum);
        return new System.Collections.CaseInsensitiveComparer().Compare(a, b);
    }
}
public class CompareTUserDe : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        int a;
        int b;
        if (x.TotalUserNum == "") a = 0; else a = Convert.ToInt32(x.TotalUserNum);
        if (y.TotalUserNum == "") b = 0; else b = Convert.ToInt32(y.TotalUserNum);
        // Comparing b before a reverses the result, so the largest total comes first.
        return new System.Collections.CaseInsensitiveComparer().Compare(b, a);
    }
}
public class CompareMUserAs : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        int a;
        int b;
        // Applies the same empty-as-zero rule to MaxUserNum.
        if (x.MaxUserNum == "") a = 0; else a = Convert.ToInt32(x.MaxUserNum);
        if (y.MaxUserNum == "") b = 0; else b = Convert.ToInt32(y.MaxUserNum);
        return new System.Collections.CaseInsensitiveComparer().Compare(a, b);
    }
}
public class CompareMUserDe : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        int a;
        int b;
        if (x.MaxUserNum == "") a = 0; else a = Convert.ToInt32(x.MaxUserNum);
        if (y.MaxUserNum == "") b = 0; else b = Convert.ToInt32(y.MaxUserNum);
        return new System.Collections.CaseInsensitiveComparer().Compare(b, a);
    }
}
public class CompareUserAs : IComparer<ProgramNode>
{
    public virtual int Compare(ProgramNode x, ProgramNode y)
    {
        int a;
        int b;
        // Applies the same rule to UserNum, so an entry holding "" ties with one holding "0".
        if (x.UserNum == "") a = 0; else a = Convert.ToInt32(x.UserNum);
        if (y.UserNum == "") b = 0; else b = Convert.ToInt32(y.UserNum);
        return new System.Collections.CaseInsensitiveComparer().Compare(a, b);
    }
}
