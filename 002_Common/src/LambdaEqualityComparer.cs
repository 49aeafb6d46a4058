/*
 * Treats two values as equal when the keys the selector extracts from them are equal, and hashes
 * by that key.
 */
using System;
using System.Collections.Generic;

public class LambdaEqualityComparer<TSource, TDest> : IEqualityComparer<TSource>
{
    Func<TSource, TDest> _selector;
    public LambdaEqualityComparer(Func<TSource, TDest> selector)
    {
        _selector = selector;
    }

    public bool Equals(TSource obj, TSource other)
    {
        return _selector(obj).Equals(_selector(other));
    }

    public int GetHashCode(TSource obj)
    {
        return _selector(obj).GetHashCode();
    }
}
