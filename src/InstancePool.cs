/*
 * Keeps one shared instance per value: Intern returns the stored instance equal to the argument,
 * or stores the argument when none exists; null passes through without being stored.
 */
using System;
using System.Collections.Generic;

namespace Privobex.AlreFen;

public sealed class InstancePool<T> where T : class, IEquatable<T>
{
    private readonly HashSet<T> values = [];

    public T? Intern(T? value)
    {
        if (value == null)
            return null;

        if (this.values.TryGetValue(value, out T? result))
            return result;

        this.values.Add(value);
        return value;
    }
    public void Clear() => this.values.Clear();
}
