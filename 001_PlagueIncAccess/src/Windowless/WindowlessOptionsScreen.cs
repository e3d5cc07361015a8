/*
 * Presents the game's audio, gameplay, video and language settings as spoken rows that Left, Right
 * and Enter can change. A static table of OptionSetting entries is built once, each entry holding
 * a read delegate, a write delegate and an optional extra-detail delegate. BuildRows runs every
 * entry's read delegate through SafeRead to build a row label. Apply runs the focused entry's
 * write delegate, calls Persist to save prefs when the write succeeds, then refreshes and speaks
 * the value read back. Every delegate reaches the game by reflection, finding the options, sound
 * and localisation managers by type name and their members by name, so a missing type or member
 * reads as not available instead of throwing. While the static Page field holds a live game
 * options page, the staged Video rows read and step that page's values instead of the saved video
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;

namespace PlagueIncAccess.Windowless
{
    // The game's option screen.
    //
    // EVERY number and every setting is read from the live game each time you
    // open this, so a change made anywhere else (the in game options menu, a
    // changed resolution) is never repeated back from a stale copy.
    //
    // Only the managers' own fields, properties and methods are used to read
    // and change each setting, save for the Video rows while the game's
    // options page shows (see Page).
    public sealed class WindowlessOptionsScreen : WindowlessScreen
    {
        /// <summary>
        /// Instance members of any visibility. Used for every field, property and method lookup on
        /// the managers, on the video settings and on the page's widgets.
        /// </summary>
        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic |
                                        BindingFlags.Instance;
        /// <summary>
        /// Static members of any visibility. Used for the managers' instance fields and for the
        /// localisation manager's members.
        /// </summary>
        private const BindingFlags SF = BindingFlags.Static | BindingFlags.Public |
                                        BindingFlags.NonPublic;

        /// <summary>
        /// Built once when the type is first used. The entries hold only names and delegates, so no
        /// setting value is cached here and each read goes back to the game.
        /// </summary>
        private static readonly OptionSetting[] s_settings = BuildTable();

        public override string Title { get { return "Options"; } }

        // ------------------------------------------------------------------
        // the model: one description per setting, in speaking order, with
        // each group's settings one after the other so down and up arrow
        // steps through them in their spoken grouping.
        // ------------------------------------------------------------------

        private static OptionSetting[] BuildTable()
        {
            // The array order is the row order, so an entry placed here is spoken and stepped at
            // that position. Staged wraps an entry with the page's widget and staged field names
            // while keeping its key, name, kind and extra detail.
            return new OptionSetting[]
            {
                // Audio.
                Volume("Pref_Audio_MasterVolume", "Master volume",
                    "Scales music and sound effects together.",
                    "MasterVolume", "SetVolumeMaster"),
                Volume("Pref_Audio_MusicVolume", "Music volume",
                    "The background score only. Lower this to hear speech " +
                    "over the game.",
                    "MusicVolumeBase", "SetVolumeMusic"),
                Volume("Pref_Audio_SFXVolume", "Sound effects volume",
                    "Interface clicks and world sounds only.",
                    "SFXVolumeBase", "SetVolumeSFX"),

                // Gameplay.
                Flag("Pref_General_AutoPause", "Auto pause",
                    "Pauses the simulation automatically when an event needs " +
                    "your attention.",
                    "mbAutoPause", "AutoPause"),
                Flag("Pref_General_BackPause", "Pause in background",
                    "Pauses the game when its window loses focus. " +
                    "Multiplayer games keep running regardless.",
                    "mbBackPause", "BackgroundPause"),
                Flag("Pref_General_ExtraPopups", "Extra popups",
                    "Shows the optional news and information popups during " +
                    "a game.",
                    "mbExtraPopups", "ExtraPopups"),
                EnumProp("Pref_General_Tooltip", "Gameplay",
                    "Tooltips",
                    "Shows the hover tooltips on interface elements.",
                    "Tooltips", SpeakOnOff),
                EnumProp("Pref_General_Interface", "Gameplay",
                    "Interface",
                    "Full shows every panel; Lite hides the secondary ones " +
                    "for a simpler screen.",
                    "InterfaceType", SpeakLower),
                Flag("Pref_General_PityMode", "Pity mode",
                    "Eases the difficulty after repeated losses. Turning it " +
                    "on also clears the game's record of your recent " +
                    "attempts.",
                    "mbPityMode", "PityMode"),
                VideoField("Pref_General_PlayVideo", "Gameplay",
                    "Intro videos",
                    "Plays the cutscene videos that introduce a game.",
                    "playVideo", SpeakOnOff),
                Sensitivity("Pref_General_Mouse_Sensitivity",
                    "Mouse sensitivity",
                    "How fast the world map scrolls when dragged with the " +
                    "mouse.",
                    "mouseSensivity", "MouseSensivityConverted"),
                Sensitivity("Pref_General_Key_Sensitivity",
                    "Keyboard sensitivity",
                    "How fast the world map scrolls when moved with the " +
                    "keyboard.",
                    "keySensivity", "KeySensivityConverted"),

                // Video.
                Staged("videoWindowed", "meTargetWindowed", SpeakLower, VideoField("Pref_Video_WindowMode", "Video",
                    "Window mode",
                    "Fullscreen or windowed, at the current resolution.",
                    "windowMode", SpeakLower, ApplyWindowMode)),
                Resolution(),
                Staged("videoFPSPopup", "meTargetFPS", SpeakFps, VideoField("Pref_Video_FPS", "Video",
                    "Frame rate limit",
                    "The highest frame rate the game will draw.",
                    "targetFps", SpeakFps)),
                Staged("videoVSync", "meVSync", SpeakVSync, VideoField("Pref_Video_VSync", "Video",
                    "Vertical sync",
                    "Syncs drawing to your monitor to remove tearing, at " +
                    "some cost in responsiveness.",
                    "vSync", SpeakVSync)),
                Staged("videoAAPopup", "meTargetAA", SpeakAA, VideoField("Pref_Video_AA", "Video",
                    "Anti aliasing",
                    "Smooths jagged edges. Higher costs more performance.",
                    "msaaLevel", SpeakAA)),
                Staged("videoAnisotropic", "meAnisotropic", SpeakLower, VideoField("Pref_Video_Anisotropic", "Video",
                    "Anisotropic filtering",
                    "Sharpens textures viewed at a steep angle.",
                    "anisotropicFiltering", SpeakLower)),
                Staged("videoDynamics", "meDynamics", SpeakOnOff, EnumProp("Pref_Video_Dynamics", "Video",
                    "Dynamic effects",
                    "Animated map decoration such as moving vehicles and " +
                    "aircraft.",
                    "ShowDynamics", SpeakOnOff)),
                Staged("videoParticles", "meParticles", SpeakOnOff, EnumProp("Pref_Video_Particles", "Video",
                    "Particle effects",
                    "Smoke, dust and similar particle systems on the map.",
                    "ShowParticles", SpeakOnOff)),

                // Language.
                LanguageSetting(),
            };
        }

        /// <summary>
        /// Adds one row per table entry, in table order, reading each value now so the label gives
        /// the current value or says it is not available.
        /// </summary>
        protected override void BuildRows(List<ModelRow> rows)
        {
            foreach (OptionSetting raw in s_settings)
            {
                // The local copy is what the row's Detail and Commit lambdas capture, so each row
                // keeps its own setting.
                OptionSetting s = raw;
                string value = SafeRead(s);
                rows.Add(new ModelRow
                {
                    Label = (value == null ? s.Name + ", not available"
                                           : s.Name + ", " + value),
                    Group = s.Group,
                    Tag = s,
                    Detail = () => Describe(s),
                    // Enter toggles a choice and explains a slider rather
                    // than moving it; Left and Right arrows change either.
                    Commit = () => Apply(s, 1, true),
                });
            }
        }

        // Every read is guarded: an option the game did not build, or one
        // this client has no counterpart to, is absent rather than an error.
        private static string SafeRead(OptionSetting s)
        {
            // A null setting or read delegate gives null, which callers speak as not available or
            // cannot be read.
            if (s == null || s.Read == null)
                return null;
            try
            {
                string value = s.Read();
                // An empty string also becomes null, so an entry whose read gives empty text is
                // spoken the same way as one that failed.
                return string.IsNullOrEmpty(value) ? null : value;
            }
            catch (Exception e)
            {
                // A throwing read is logged and treated as absent, so one broken setting does not
                // stop the other rows from being built.
                AccessibilityUtils.LogFatalError(e);
                return null;
            }
        }

        /// <summary>
        /// Builds the detail text for a row: the name and live value, the setting's explanation,
        /// any extra detail, and then a hint that matches how the setting can be changed.
        /// </summary>
        private string Describe(OptionSetting s)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(s.Name);
            // Read again here rather than taken from the row label, so the detail reflects any
            // change made since the rows were built.
            string value = SafeRead(s);
            sb.Append(value == null ? ", cannot be read right now"
                                    : ", " + value);
            if (!string.IsNullOrEmpty(s.What))
            {
                sb.Append(". ");
                sb.Append(s.What);
            }

            // The detail a plain read cannot express.
            string extra = null;
            // In the table, only the language setting supplies an extra detail. A failure there is
            // logged and the rest of the description is still spoken.
            if (s.ExtraDetail != null)
            {
                try
                {
                    extra = s.ExtraDetail();
                }
                catch (Exception e)
                {
                    AccessibilityUtils.LogFatalError(e);
                }
            }
            if (!string.IsNullOrEmpty(extra))
            {
                sb.Append(' ');
                sb.Append(extra);
            }

            // The hint depends only on the kind. Staged copies the wrapped setting's kind, so
            // staged Video rows get the Choice hint.
            switch (s.Kind)
            {
                case SettingKind.Percent:
                    sb.Append(" Left and Right arrows change it by 5 " +
                              "percent.");
                    break;
                case SettingKind.Choice:
                    sb.Append(" Left and Right arrows change it.");
                    break;
                case SettingKind.Info:
                    sb.Append(" This one is read only here.");
                    break;
            }
            return sb.ToString();
        }

        // Moves the focused setting one step.
        public void Adjust(int direction)
        {
            // Any negative direction becomes -1 and zero or positive becomes 1, so a caller can
            // pass a raw key delta. enterPressed is false, so percentage settings move too.
            Apply(Focused(), direction >= 0 ? 1 : -1, false);
        }

        public void Toggle()
        {
            // Takes the same path as a row's Commit: it steps a choice forward once and only
            // explains a percentage or read-only setting.
            Apply(Focused(), 1, true);
        }

        // Writes the game's prefs so a change made here survives the next
        // launch.
        public void Persist()
        {
            // Does nothing when the options manager cannot be found. A save error is logged, not
            // thrown, and the change already made in the game is left in place.
            object options = Options();
            if (options == null)
                return;
            try
            {
                // Only a parameterless SavePrefs is taken; if the manager has none, nothing is
                // saved.
                MethodInfo m = options.GetType().GetMethod(
                    "SavePrefs", BF, null, Type.EmptyTypes, null);
                if (m != null)
                    m.Invoke(options, null);
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
        }

        private OptionSetting Focused()
        {
            // Gives null when no row has focus or when the focused row's tag is not a setting.
            // Apply speaks that case as nothing selected.
            ModelRow row = Current;
            return row != null ? row.Tag as OptionSetting : null;
        }

        // enterPressed is true for Enter, but false for Left and Right
        // arrows. A percentage slider moves only by a direction: pressing
        // Enter explains how to change it instead of silently adding five
        // percent.
        private void Apply(OptionSetting s, int direction, bool enterPressed)
        {
            if (s == null)
            {
                Say("Nothing selected.", true);
                return;
            }
            // A read-only entry, such as Screen resolution with no write delegate, is never
            // written. Its current value and explanation are spoken instead.
            if (s.Kind == SettingKind.Info || s.Write == null)
            {
                string held = SafeRead(s);
                Say(held == null
                        ? s.Name + " cannot be read right now. " + s.What
                        : s.Name + ", " + held + ". " + s.What, true);
                return;
            }
            if (s.Kind == SettingKind.Percent && enterPressed)
            {
                string held = SafeRead(s);
                Say(held == null
                        ? s.Name + " cannot be read right now."
                        : s.Name + ", " + held +
                          ". Use Left and Right arrows to adjust.", true);
                return;
            }
            // Read before the write so the two results can be compared. For example, master volume
            // already at 100 percent stepped right still reads 100 percent and is spoken as
            // unchanged.
            string before = SafeRead(s);
            bool ok;
            try
            {
                // A write delegate returns false when it found nothing it could change. A throw is
                // logged and counted as the same failure.
                ok = s.Write(direction);
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                ok = false;
            }
            // Prefs are saved only after a successful write, so a failed step does not trigger a
            // save.
            if (ok)
                Persist();
            Refresh();
            // Read after Refresh straight from the game, so the spoken value is what the game now
            // holds, not the value this code tried to set.
            string after = SafeRead(s);
            // There are three outcomes: unreadable after the write, write refused, or written. A
            // successful write that leaves the same text is spoken as unchanged, which is how a
            // widget step that did not move the page's staged value shows up.
            if (after == null)
                Say(s.Name + " could not be read back, so it may not have" +
                    " changed.", true);
            else if (!ok)
                Say(s.Name + ", " + after + ", could not be changed.", true);
            else
                Say(after == before ? s.Name + ", " + after + ", unchanged."
                                    : s.Name + ", " + after, true);
        }

        // ------------------------------------------------------------------
        // reading the game
        // ------------------------------------------------------------------

        private static bool Alive(object o)
        {
            if (o == null)
                return false;
            // A plain object counts as alive whenever it is non-null. A UnityEngine.Object also
            // goes through Unity's overloaded inequality, which treats a destroyed object as null,
            // so a destroyed manager or page is seen as gone.
            UnityEngine.Object u = o as UnityEngine.Object;
            return ReferenceEquals(u, null) || u != null;
        }

        private static object Options()
        {
            try
            {
                // The manager is found by type name through TypeCache and its static instance
                // field. A missing type or field, a destroyed instance or any exception gives
                // null, which every setting that needs the manager reports as not available.
                Type t = TypeCache.Resolve("COptionsManager");
                object o = t != null ? t.GetField("instance", SF)?.GetValue(null) : null;
                return Alive(o) ? o : null;
            }
            catch { return null; }
        }

        private static object Sound()
        {
            try
            {
                // The same lookup as Options, for the sound manager that the volume settings read
                // and call.
                Type t = TypeCache.Resolve("CSoundManager");
                object o = t != null ? t.GetField("instance", SF)?.GetValue(null) : null;
                return Alive(o) ? o : null;
            }
            catch { return null; }
        }

        private static object Video()
        {
            object options = Options();
            // The object held in the options manager's videoSettings field. The unstaged Video
            // rows, Screen resolution and ApplyWindowMode all read through this.
            return options == null ? null : Fld(options, "videoSettings");
        }

        // The language list and active language are read on demand only;
        // nothing here holds either between screens.
        private static Type LocManager()
        {
            // Only the type is needed, because every language member used here is static.
            try { return TypeCache.Resolve("CLocalisationManager"); }
            catch { return null; }
        }

        // -- plain members ------------------------------------------------

        private static object Fld(object o, string name)
        {
            // Fld, Prp, SetFld and SetPrp catch every exception and return null or false, so the
            // read and write delegates only need null and false checks.
            try { return o?.GetType().GetField(name, BF)?.GetValue(o); }
            catch { return null; }
        }

        private static bool SetFld(object o, string name, object value)
        {
            try
            {
                // A missing field gives false, and so does a failed SetValue, for instance one
                // given a value of the wrong type.
                FieldInfo fi = o?.GetType().GetField(name, BF);
                if (fi == null)
                    return false;
                fi.SetValue(o, value);
                return true;
            }
            catch { return false; }
        }

        private static object Prp(object o, string name)
        {
            try
            {
                // A property without a getter reads as null, the same as one that does not exist.
                PropertyInfo pi = o?.GetType().GetProperty(name, BF);
                return pi != null && pi.CanRead ? pi.GetValue(o, null) : null;
            }
            catch { return null; }
        }

        private static bool SetPrp(object o, string name, object value)
        {
            try
            {
                PropertyInfo pi = o?.GetType().GetProperty(name, BF);
                // A missing or read-only property gives false, which is what lets Sensitivity fall
                // back to writing its field.
                if (pi == null || !pi.CanWrite)
                    return false;
                pi.SetValue(o, value, null);
                return true;
            }
            catch { return false; }
        }

        // The type a property's setter takes; used to build an enum value
        // COptionsManager's own setter will accept.
        private static Type SetterType(object o, string name)
        {
            try
            {
                PropertyInfo pi = o?.GetType().GetProperty(name, BF);
                // The setter is taken even when it is not public. Only a setter with exactly one
                // parameter yields a type.
                MethodInfo setter = pi?.GetSetMethod(true);
                ParameterInfo[] pp = setter?.GetParameters();
                return pp != null && pp.Length == 1 ? pp[0].ParameterType : null;
            }
            catch { return null; }
        }

        // A setter the game gives a single float: every volume.
        private static bool CallFloat(object o, string method, float value)
        {
            try
            {
                // Only an overload taking exactly one float matches.
                MethodInfo m = o?.GetType().GetMethod(
                    method, BF, null, new Type[] { typeof(float) }, null);
                if (m == null)
                    return false;
                m.Invoke(o, new object[] { value });
                return true;
            }
            catch { return false; }
        }

        private static float ToF(object o)
        {
            // Null or an unconvertible value reads as 0, so a broken volume or sensitivity is
            // spoken as 0 percent.
            try { return o == null ? 0f : Convert.ToSingle(o); }
            catch { return 0f; }
        }

        private static bool ToBool(object o)
        {
            // Null or an unconvertible value reads as false. Flag then speaks it as off, and a
            // step writes it as if turning it on.
            try { return o != null && Convert.ToBoolean(o); }
            catch { return false; }
        }

        private static float Clamp01(float v)
        {
            return v < 0f ? 0f : (v > 1f ? 1f : v);
        }

        // ------------------------------------------------------------------
        // speaking the values
        // ------------------------------------------------------------------

        private static string Percent(float v)
        {
            // The value is clamped to 0..1 and rounded to a whole percent, so 0.333 is spoken as
            // 33 percent and 1.2 as 100 percent.
            return ((int)Math.Round(Clamp01(v) * 100d)).ToString() + " percent";
        }

        // Left and Right move a slider to the next multiple of 5 percent.
        private static float StepPercent(float current, int direction)
        {
            // Worked numbers: from 0.47, pct is 47. Right gives (9 + 1) × 5 = 50 and left gives
            // (51 / 5 - 1) × 5 = 45. From exactly 50, right gives 55 and left gives 45. Integer
            // division does the snapping, and the bounds keep 100 at 100 when stepping right and 0
            // at 0 when stepping left.
            int pct = (int)Math.Round(Clamp01(current) * 100d);
            int next = direction >= 0 ? ((pct / 5) + 1) * 5
                                      : (((pct + 4) / 5) - 1) * 5;
            if (next < 0) next = 0;
            if (next > 100) next = 100;
            return next / 100f;
        }

        // The enum value after (direction positive) or before the current
        // one, wrapping, for the game's own enum. Built for the live type so
        // every value is reachable.
        private static object NextEnum(Type t, object current, int direction)
        {
            try
            {
                // A null or non-enum type gives null, which each caller treats as a failed step.
                if (t == null || !t.IsEnum)
                    return null;
                Array values = Enum.GetValues(t);
                if (values.Length == 0)
                    return null;
                // Values are compared by their numbers. If the current value is not one of the
                // named values, index stays 0 and the step starts from the first value.
                long cur = Convert.ToInt64(current);
                int index = 0;
                for (int i = 0; i < values.Length; i++)
                {
                    if (Convert.ToInt64(values.GetValue(i)) == cur)
                    {
                        index = i;
                        break;
                    }
                }
                // Wraps at both ends: left from the first value gives the last, and right from the
                // last gives the first. A two-value enum therefore just toggles in either
                // direction.
                int next = index + (direction >= 0 ? 1 : -1);
                if (next < 0) next = values.Length - 1;
                if (next >= values.Length) next = 0;
                return values.GetValue(next);
            }
            catch { return null; }
        }

        private static string SpeakOnOff(object v)
        {
            // Only a numeric 1 is on. Zero and every other value are off, including null, which
            // converts to 0.
            try { return Convert.ToInt64(v) == 1L ? "on" : "off"; }
            catch { return null; }
        }

        private static string SpeakLower(object v)
        {
            // The value's own name, lowercased. Null or empty gives null, which reads as not
            // available.
            string s = v != null ? v.ToString() : null;
            return string.IsNullOrEmpty(s) ? null : s.ToLowerInvariant();
        }

        private static string SpeakAA(object v)
        {
            try
            {
                long n = Convert.ToInt64(v);
                // Zero or less is off; any other level is spoken as a multiplier, so 4 becomes "4
                // times".
                return n <= 0L ? "off" : n.ToString() + " times";
            }
            catch { return null; }
        }

        private static string SpeakFps(object v)
        {
            try
            {
                long n = Convert.ToInt64(v);
                // The enum's number is spoken, not its name, so a value of 60 becomes "60 frames
                // per second".
                return n.ToString() + " frames per second";
            }
            catch { return null; }
        }

        private static string SpeakVSync(object v)
        {
            try
            {
                // Values 0, 1 and 2 have spoken meanings; any other value falls back to its
                // lowercased name.
                switch (Convert.ToInt64(v))
                {
                    case 0L: return "off";
                    case 1L: return "on, every frame";
                    case 2L: return "on, every second frame";
                    default: return SpeakLower(v);
                }
            }
            catch { return null; }
        }

        // ------------------------------------------------------------------
        // the setting descriptions, in the order they are read down the page
        // ------------------------------------------------------------------

        private static OptionSetting Volume(string key, string name, string what,
                                            string readProp, string writeMethod)
        {
            // A volume is read from a property on the sound manager but written through a method
            // that takes a float, in 5 percent steps.
            return new OptionSetting(key, "Audio", name, what, SettingKind.Percent,
                () =>
                {
                    object sound = Sound();
                    if (sound == null) return null;
                    object v = Prp(sound, readProp);
                    return v == null ? null : Percent(ToF(v));
                },
                dir =>
                {
                    object sound = Sound();
                    if (sound == null) return false;
                    // The write reads the current value again at the moment of the step, so a
                    // change made in the game's own menu is stepped from rather than overwritten.
                    object v = Prp(sound, readProp);
                    if (v == null) return false;
                    return CallFloat(sound, writeMethod,
                                     StepPercent(ToF(v), dir));
                },
                null);
        }

        // A bool manager field, read straight and written back through its
        // property as the enum value the property's setter takes.
        private static OptionSetting Flag(string key, string name, string what,
                                          string field, string prop)
        {
            // The value is read from the field, but written only through the property, so both
            // must exist for a step to succeed.
            return new OptionSetting(key, "Gameplay", name, what,
                SettingKind.Choice,
                () =>
                {
                    object options = Options();
                    if (options == null) return null;
                    object v = Fld(options, field);
                    return v == null ? null : (ToBool(v) ? "on" : "off");
                },
                dir =>
                {
                    object options = Options();
                    if (options == null) return false;
                    object cur = Fld(options, field);
                    if (cur == null) return false;
                    // One path, the property, so the manager applies the
                    // change itself.
                    Type enumType = SetterType(options, prop);
                    // If the property's setter does not take an enum, the toggle fails without
                    // writing anything.
                    if (enumType == null || !enumType.IsEnum)
                        return false;
                    object next;
                    try
                    {
                        // The new value is the opposite of the field: a true field writes enum
                        // value 0 and a false field writes 1. Direction is ignored, so Left and
                        // Right both toggle.
                        next = Enum.ToObject(enumType, ToBool(cur) ? 0 : 1);
                    }
                    catch { return false; }
                    return SetPrp(options, prop, next);
                },
                null);
        }

        // A Property-backed enum, read the way the game shows it.
        private static OptionSetting EnumProp(string key, string group,
                                              string name, string what,
                                              string prop,
                                              Func<object, string> speak)
        {
            // The same property is both read and stepped. The enum type is taken from the live
            // value, so NextEnum sees all of its values.
            return new OptionSetting(key, group, name, what, SettingKind.Choice,
                () =>
                {
                    object options = Options();
                    if (options == null) return null;
                    object v = Prp(options, prop);
                    return v == null ? null : speak(v);
                },
                dir =>
                {
                    object options = Options();
                    if (options == null) return false;
                    object cur = Prp(options, prop);
                    if (cur == null) return false;
                    object next = NextEnum(cur.GetType(), cur, dir);
                    if (next == null) return false;
                    return SetPrp(options, prop, next);
                },
                null);
        }

        // An enum field on COptionsManager.videoSettings. extraApply runs
        // after the field is written, for the one video change that must
        // also be told to the running game.
        private static OptionSetting VideoField(string key, string group,
                                                string name, string what,
                                                string field,
                                                Func<object, string> speak,
                                                Action<object> extraApply = null)
        {
            // Steps a field on the video settings object directly. extraApply runs only after that
            // field has been written.
            return new OptionSetting(key, group, name, what, SettingKind.Choice,
                () =>
                {
                    object video = Video();
                    if (video == null) return null;
                    object v = Fld(video, field);
                    return v == null ? null : speak(v);
                },
                dir =>
                {
                    object video = Video();
                    if (video == null) return false;
                    object cur = Fld(video, field);
                    if (cur == null) return false;
                    object next = NextEnum(cur.GetType(), cur, dir);
                    if (next == null || !SetFld(video, field, next))
                        return false;
                    // In the table, only Window mode passes an extraApply, which is
                    // ApplyWindowMode, and it receives the new enum value.
                    if (extraApply != null)
                        extraApply(next);
                    return true;
                },
                null);
        }

        // The game's options page while its binder is bound. Its Video panel
        // only stages a change (ApplyVideo applies it, ConfirmApply saves it,
        // CancelApply goes back to the saved value), so while it shows, a
        // Video row reads the staged value and steps the page's own widget.
        internal static MonoBehaviour Page;

        private static OptionSetting Staged(string widget, string staged,
                                            Func<object, string> speak,
                                            OptionSetting s)
        {
            // Each delegate checks Page when it runs, not when the table is built, so the same row
            // switches between staged and saved values as the page opens and closes.
            return new OptionSetting(s.Key, s.Group, s.Name, s.What, s.Kind,
                () => Alive(Page) ? speak(Fld(Page, staged)) : s.Read(),
                dir => Alive(Page)
                    ? StepWidget(Fld(Page, widget) as Component, Fld(Page, staged), dir)
                    : s.Write(dir),
                s.ExtraDetail);
        }

        // A dropdown is set to the next value, which its onSelect handler
        // stages; a selector's arrow runs the page's handler, which steps it.
        private static bool StepWidget(Component widget, object cur, int dir)
        {
            // The next value is worked out from the page's staged field, not from the widget. A
            // dropdown is handed only that value's name.
            object next = cur == null ? null : NextEnum(cur.GetType(), cur, dir);
            if (widget == null || next == null)
                return false;
            MethodInfo setByValue = widget.GetType().GetMethod(
                "SetByValue", BF, null, new Type[] { typeof(string) }, null);
            // A widget with a SetByValue(string) method is given the next enum's name. Any other
            // widget goes to the binder's StepSelector with the direction.
            if (setByValue != null)
                setByValue.Invoke(widget, new object[] { next.ToString() });
            else
                PlagueIncAccess.Plugin.Binders.OptionsBinder.StepSelector(widget, dir >= 0);
            // True means a step was sent, not that it took effect. Apply's read back of the staged
            // value shows whether it moved.
            return true;
        }

        // The sensitivity is read from its field and written through the
        // given property.
        private static OptionSetting Sensitivity(string key, string name,
                                                 string what, string field,
                                                 string prop)
        {
            // Read from the options manager's field and stepped in 5 percent steps like a volume.
            return new OptionSetting(key, "Gameplay", name, what,
                SettingKind.Percent,
                () =>
                {
                    object options = Options();
                    if (options == null) return null;
                    object v = Fld(options, field);
                    return v == null ? null : Percent(ToF(v));
                },
                dir =>
                {
                    object options = Options();
                    if (options == null) return false;
                    object v = Fld(options, field);
                    if (v == null) return false;
                    // StepPercent clamps first, so a stored value outside 0..1 is stepped from 0
                    // or 100 percent; for example, 1.5 stepped left becomes 0.95.
                    float next = StepPercent(ToF(v), dir);
                    // The property is tried first; only if it cannot be set
                    // is the field written directly.
                    if (SetPrp(options, prop, next))
                        return true;
                    return SetFld(options, field, next);
                },
                null);
        }

        // Read only: spoken as width by height.
        private static OptionSetting Resolution()
        {
            // Kind Info with no write delegate, so Apply only speaks it. The key names the width
            // pref even though both width and height are read.
            return new OptionSetting("Pref_Video_ResolutionW", "Video",
                "Screen resolution",
                "Change this on the game's own Video options tab, which gives " +
                "you ten seconds to confirm and reverts by itself if the new " +
                "mode does not work.",
                SettingKind.Info,
                () =>
                {
                    object video = Video();
                    if (video == null) return null;
                    object w = Fld(video, "windowWidth");
                    object h = Fld(video, "windowHeight");
                    if (w == null || h == null) return null;
                    try
                    {
                        // Both sizes are spoken as whole numbers, for example "1920 by 1080".
                        return Convert.ToInt32(w).ToString() + " by " +
                               Convert.ToInt32(h).ToString();
                    }
                    catch { return null; }
                },
                null, null);
        }

        // Applies the new window mode to the running game at the current
        // resolution.
        private static void ApplyWindowMode(object mode)
        {
            try
            {
                object video = Video();
                if (video == null) return;
                object w = Fld(video, "windowWidth");
                object h = Fld(video, "windowHeight");
                if (w == null || h == null) return;
                int width = Convert.ToInt32(w), height = Convert.ToInt32(h);
                // With either size unreadable or below 800 by 600, the new mode stays written in
                // the video settings but the running screen is not changed.
                if (width < 800 || height < 600)
                    return;
                // Mode value 0 means fullscreen; every other value means windowed.
                bool fullscreen = Convert.ToInt64(mode) == 0L;
                Screen.SetResolution(width, height, fullscreen);
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
        }

        // Language cycles through the game's own language list.
        private static OptionSetting LanguageSetting()
        {
            // The language list and the active language both come from static members of the
            // localisation manager.
            return new OptionSetting("Pref_Accessability_Language", "Language",
                "Language",
                "Sets the language of all in-game text.",
                SettingKind.Choice,
                () => ActiveLanguage(),
                dir =>
                {
                    // An active language and a non-empty list are both required; without either,
                    // the step fails.
                    string active = ActiveLanguage();
                    string[] names = Languages();
                    if (string.IsNullOrEmpty(active) || names == null ||
                        names.Length == 0)
                        return false;
                    // An active language missing from the list is treated as the first entry, so
                    // the step lands on the second or the last language.
                    int index = Array.IndexOf(names, active);
                    if (index < 0) index = 0;
                    int next = index + (dir >= 0 ? 1 : -1);
                    if (next < 0) next = names.Length - 1;
                    if (next >= names.Length) next = 0;
                    if (!SetActiveLanguage(names[next]))
                        return false;
                    // Success means the active language reads back equal to the one just set,
                    // ignoring case. A setter that ignores the value therefore counts as a
                    // failure.
                    return string.Equals(ActiveLanguage(), names[next],
                                         StringComparison.OrdinalIgnoreCase);
                },
                () =>
                {
                    // With a differing native name and three languages, this gives "Written in
                    // that language as", then the native name, then "3 languages available."
                    StringBuilder sb = new StringBuilder();
                    string active = ActiveLanguage();
                    string native = string.IsNullOrEmpty(active) ? null
                                        : LocalisedLanguageName(active);
                    // The native name is added only when it differs from the active name, ignoring
                    // case, so the same word is not spoken twice.
                    if (!string.IsNullOrEmpty(native) &&
                        !string.Equals(native, active,
                                       StringComparison.OrdinalIgnoreCase))
                    {
                        sb.Append("Written in that language as ");
                        sb.Append(native);
                        sb.Append('.');
                    }
                    string[] names = Languages();
                    if (names != null && names.Length > 0)
                    {
                        if (sb.Length > 0) sb.Append(' ');
                        sb.Append(names.Length);
                        sb.Append(" languages available.");
                    }
                    return sb.ToString();
                });
        }

        // -- language (CLocalisationManager)

        private static string ActiveLanguage()
        {
            try
            {
                // ActiveLanguage is a static property, so it is read with a null target.
                PropertyInfo pi = LocManager()?.GetProperty(
                    "ActiveLanguage", SF);
                return pi != null && pi.CanRead
                    ? pi.GetValue(null, null) as string : null;
            }
            catch { return null; }
        }

        private static bool SetActiveLanguage(string value)
        {
            try
            {
                PropertyInfo pi = LocManager()?.GetProperty("ActiveLanguage", SF);
                if (pi == null || !pi.CanWrite)
                    return false;
                pi.SetValue(null, value, null);
                return true;
            }
            catch { return false; }
        }

        private static string[] Languages()
        {
            try
            {
                // GetLanguages must be a static, parameterless method returning a string array.
                // Any other return type gives null, and the language cannot then be stepped.
                MethodInfo m = LocManager()?.GetMethod(
                    "GetLanguages", SF, null, Type.EmptyTypes, null);
                return m?.Invoke(null, null) as string[];
            }
            catch { return null; }
        }

        private static string LocalisedLanguageName(string key)
        {
            try
            {
                // Used only for the language row's extra detail; a null result leaves that
                // sentence out.
                MethodInfo m = LocManager()?.GetMethod(
                    "GetLanguageNameLocalised", SF, null, new Type[] { typeof(string) }, null);
                return m?.Invoke(null, new object[] { key }) as string;
            }
            catch { return null; }
        }
    }
}
