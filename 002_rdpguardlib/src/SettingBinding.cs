/*
 * Holds, in readonly fields, a setting key, its current argument and rule, and the callback
 * BindingBuilder uses to write a new value and rule.
 */
using System;
internal sealed class SettingBinding
{
    public readonly string Key;

    public readonly string Argument;

    public readonly ValueRule Rule;

    public readonly System.Action<string, ValueRule> Apply;
    public SettingBinding(string key, string argument, ValueRule rule, System.Action<string, ValueRule> apply)
    {
        this.Key = key;
        this.Argument = argument;
        this.Rule = rule;
        this.Apply = apply;
    }
}
