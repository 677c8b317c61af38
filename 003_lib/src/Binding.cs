internal sealed class Binding<T>
{
    public string Key { get; set; }
    public string Description { get; set; }
    public string Value { get; set; }
    public ValueSetter Setter;
    public ValueGetter Getter;
    public ValueMatcher Matcher;

    public delegate void ValueSetter(T target, string value);
    public delegate string ValueGetter(T target);
    public delegate bool ValueMatcher(T target, bool flag);
}
