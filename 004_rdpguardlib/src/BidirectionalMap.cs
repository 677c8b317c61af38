using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Dictionary helper class for quickly converting to/from things using a dictionary lookup.
/// </summary>
/// <typeparam name="T0">Type 0 of the map</typeparam>
/// <typeparam name="T1">Type 1 of the map</typeparam>
public class BidirectionalMap<T0, T1>
{
    /// <summary>
    /// Actual map implemented as a Dictionary
    /// </summary>
    private readonly Dictionary<T0, T1> _internal;

    /// <summary>
    /// T0 value to return if the provided T1 is not in the map
    /// </summary>
    private readonly T0 _throwaway;

    /// <summary>
    /// T1 value to return if the provided T0 is not in the map
    /// </summary>
    private readonly T1 _throwaway2;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="_value0">Dictionary to map</param>
    /// <param name="_value1">T0 value to return if T0 is not defined</param>
    /// <param name="_defaultValue">T1 value to return if T1 is not defined</param>
    public BidirectionalMap(Dictionary<T0, T1> _value0, T0 _value1, T1 _defaultValue)
    {
        // The dictionary is kept by reference, so later changes by the caller show up in lookups.
        _internal = _value0;
        _throwaway = _value1;
        _throwaway2 = _defaultValue;
    }

    /// <summary>
    /// Array of T0 values
    /// </summary>
    public T0[] Keys => _internal.Keys.ToArray();

    /// <summary>
    /// Array of T1 values
    /// </summary>
    public T1[] Values => _internal.Values.ToArray();

    /// <summary>
    /// Default indexer, looks up T1 type by converting provided T0 argument
    /// </summary>
    /// <param name="_type">Type to lookup</param>
    public T1 this[T0 _type]
    {
        get { return GetValue(_type); }
    }

    /// <summary>
    /// Converts the given T0 into a T1
    /// </summary>
    /// <param name="_type">T0 value to convert to T1</param>
    /// <returns>Converted value</returns>
    public virtual T1 GetValue(T0 _type)
    {
        // Missing keys return the configured default instead of throwing; a null key throws in the
        // dictionary.
        if (!_internal.ContainsKey(_type))
        {
            return _throwaway2;
        }

        return _internal[_type];
    }

    /// <summary>
    /// Default indexer, looks up T0 type by converting provided T1 argument
    /// </summary>
    /// <param name="_t">Type to lookup</param>
    public T0 this[T1 _t]
    {
        get { return FromT(_t); }
    }

    /// <summary>
    /// Converts the given T1 into a T0
    /// </summary>
    /// <param name="_t">T1 value to convert to T0</param>
    /// <returns>Converted value</returns>
    public virtual T0 FromT(T1 _t)
    {
        // Reverse lookup is a linear scan; with duplicate values the first in dictionary
        // enumeration order wins.
        foreach (var kvp in _internal)
        {
            // A null stored value throws here when reached.
            if (kvp.Value.Equals(_t))
            {
                return kvp.Key;
            }
        }
        // Returned when no value matches, including an empty map.
        return _throwaway;
    }
}
