/*
 * Merges a new sequence into an existing list in place. UpdateList pairs each new item with the
 * first unclaimed existing item that matches accepts, stores the merge result when it differs,
 * inserts or appends unpaired items, then removes unclaimed originals that mismatch accepts.
 * ReplaceContents combines the factory delegates so the list ends up holding the same items as
 * newValues, with kept items in their old order and new ones appended.
 */
using System;
using System.Collections.Generic;

#nullable disable
namespace Dazzle
{
  public static class ListUtils
  {
    public static ListUtils.Matches<string> MatchString = new ListUtils.Matches<string>(string.Equals);

    public static ListUtils.Merge<T> MergeOrig<T>()
    {
      return new ListUtils.Merge<T>((a, b) => a);
    }

    public static ListUtils.Merge<T> MergeNew<T>()
    {
      return new ListUtils.Merge<T>((a, b) => b);
    }

    public static ListUtils.MisMatch<T> MisMatchAll<T>()
    {
      return new ListUtils.MisMatch<T>(x => true);
    }

    public static void UpdateList<T>(
      IList<T> list,
      IEnumerable<T> newList,
      ListUtils.Matches<T> matches,
      ListUtils.MisMatch<T> mismatch,
      ListUtils.Merge<T> merge,
      IComparer<T> sort)
    {
      // Start and End bracket the whole update, and End sits in finally so it runs even when a
      // delegate throws.
      if (list is IBatchedCollection)
        ((IBatchedCollection) list).Start();
      try
      {
        int count = list.Count;
        int num1 = count;
        // Claimed flags, one per original position, so each existing item pairs with at most one
        // new item.
        IList<bool> boolList = (IList<bool>) new List<bool>(count);
        for (int index = 0; index < list.Count; ++index)
          boolList.Add(false);
        foreach (T obj in newList)
        {
          bool flag = false;
          int index;
          for (index = 0; index < count; ++index)
          {
            if (!boolList[index])
            {
              T orig = list[index];
              // Assumes the list is ordered by sort. Example: list [1,3,5] and new item 2 stop at
              // index 1, and 2 is inserted there, giving [1,2,3,5].
              if (sort != null && sort.Compare(orig, obj) > 0)
                break;
              if (matches(orig, obj))
              {
                T y = merge(orig, obj);
                if (!object.Equals(y, orig))
                  list[index] = y;
                boolList[index] = true;
                flag = true;
                break;
              }
            }
          }
          if (!flag)
          {
            if (index < count)
            {
              list.Insert(index, obj);
              boolList.Insert(index, true);
              ++num1;
              ++count;
            }
            else
              list.Add(obj);
          }
        }
        // Runs backwards so RemoveAt does not shift unvisited positions; appended items lie past
        // num1 and are never removed.
        for (int index = num1 - 1; index >= 0; --index)
        {
          if (!boolList[index] && mismatch(list[index]))
            list.RemoveAt(index);
        }
      }
      finally
      {
        if (list is IBatchedCollection)
          ((IBatchedCollection) list).End();
      }
    }

    public static void UpdateList<T>(
      IList<T> list,
      IEnumerable<T> newList,
      ListUtils.Matches<T> matches,
      ListUtils.MisMatch<T> mismatch,
      ListUtils.Merge<T> merge)
    {
      ListUtils.UpdateList<T>(list, newList, matches, mismatch, merge, (IComparer<T>) null);
    }

    public static void ReplaceContents<T>(IList<T> listToChange, IEnumerable<T> newValues)
    {
      ListUtils.UpdateList<T>(listToChange, newValues, (ListUtils.Matches<T>)((a, b) => object.Equals(a, b)), ListUtils.MisMatchAll<T>(), ListUtils.MergeNew<T>());
    }

    public static int IndexOf<T>(this IList<T> list, T item, IComparer<T> comparer)
    {
      int count = list.Count;
      for (int index = 0; index < count; ++index)
      {
        if (comparer.Compare(item, list[index]) == 0)
          return index;
      }
      return -1;
    }

    public delegate bool Matches<T>(T a, T b);

    public delegate T Merge<T>(T orig, T newvalue);

    public delegate bool MisMatch<T>(T a);
  }
}
