using System.Collections.Generic;

/// <summary>
/// Map of values to display labels
/// </summary>
public class LabelMap<T> : BidirectionalMap<T, string>
{
    /// <summary>
    /// Label used if a value is not in the known list
    /// </summary>
    public const string UnknownLabel = "Unknown";

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="_value0">Dictionary to map</param>
    /// <param name="_value1">Value to return if a label is not found</param>
    public LabelMap(Dictionary<T, string> _value0, T _value1) : base(_value0, _value1, ResourceStringTable.GetString(25949)){}
}
