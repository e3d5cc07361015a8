/*
 * Bundles a setting's fixed texts and kind with its delegates: Read returns the current value as a
 * string, Write takes an integer and returns a bool, and ExtraDetail optionally supplies more
 * text.
 */
using System;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// One setting: its key, group, name and description, and how its current value is read and a new one written.
    /// </summary>
    public sealed class OptionSetting
    {
        public readonly string Key;
        public readonly string Group;
        public readonly string Name;
        public readonly string What;
        public readonly SettingKind Kind;
        internal readonly Func<string> Read;
        internal readonly Func<int, bool> Write;
        internal readonly Func<string> ExtraDetail;

        internal OptionSetting(string key, string group, string name, string what, SettingKind kind, Func<string> read, Func<int, bool> write, Func<string> extraDetail = null)
        {
            Key = key;
            Group = group;
            Name = name;
            What = what;
            Kind = kind;
            Read = read;
            Write = write;
            // ExtraDetail is null whenever the constructor is called without it, so a caller must
            // check it before invoking it.
            ExtraDetail = extraDetail;
        }
    }
}
