using PlagueIncAccess.Input;

namespace PlagueIncAccess.Windowless
{
    // Kinds of settings the accessible screens expose. Info rows are
    // read-only.
    public enum SettingKind { Percent, Choice, Info }
    /// <summary>
    /// Filter choices for achievement lists.
    /// </summary>
    public enum AchievementView { All, Unlocked, Locked }
}
