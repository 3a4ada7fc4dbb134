/*
 * Describes a keyboard shortcut made of a main key and up to two modifiers, tests it against a
 * KeyboardState, and converts it to and from text such as "Ctrl+Shift+PageUp". Keys.F1 serves
 * throughout as the unset marker: a main key of F1 never matches, and a modifier of F1 means that
 * slot is empty. isPressed checks the main key through isMainKeyPressed, then the modifiers
 * through ModifierIsPressed and UniqueModifierPressed, which treat the left and right variants of
 * Shift, Ctrl and Alt as one key. ToString and KeyCombinationFromString share the same names and
 * order, modifiers first and the main key last.
 */
namespace TorraVia.D3D
{
    using System;
    using System.Windows.Forms;

    public class KeyCombination
    {
        public Keys MainKey = Keys.F1;
        public Keys Modifier1Key = Keys.F1;
        public Keys Modifier2Key = Keys.F1;
        /// <summary>
        /// The main keys offered by GetAllowedKeys.
        /// </summary>
        public static Keys[] AllowedKeys = new Keys[] { Keys.Up, Keys.Left, Keys.Down, Keys.Right, Keys.Prior, Keys.Next, Keys.Insert, Keys.Delete, Keys.NumPad0, Keys.NumPad1, Keys.NumPad2, Keys.NumPad3, Keys.NumPad4, Keys.NumPad5, Keys.NumPad6, Keys.NumPad7, Keys.NumPad8, Keys.NumPad9, Keys.Add, Keys.Subtract, Keys.Multiply };

        public KeyCombination(Keys aMainKey)
        {
            this.MainKey = aMainKey;
        }

        public KeyCombination(Keys aMainKey, Keys aModifier1Key)
        {
            this.MainKey = aMainKey;
            this.Modifier1Key = aModifier1Key;
        }

        public KeyCombination(Keys aMainKey, Keys aModifier1Key, Keys aModifier2Key)
        {
            this.MainKey = aMainKey;
            this.Modifier1Key = aModifier1Key;
            this.Modifier2Key = aModifier2Key;
        }

        /// <summary>
        /// With no modifier set, only the main key is checked, so extra held modifiers still match.
        /// With one modifier, that modifier must be held and no other modifier kind may be; with
        /// two, both must be held and a third kind is not checked. For example, Ctrl+Up does not
        /// fire while Ctrl, Shift and Up are all held, but a plain Up combination does.
        /// </summary>
        public bool isPressed(KeyboardState state)
        {
            if (this.MainKey == Keys.F1)
            {
                return false;
            }
            if (!this.isMainKeyPressed(state))
            {
                return false;
            }
            if (this.Modifier1Key != Keys.F1)
            {
                if (this.ModifierIsPressed(state, this.Modifier1Key))
                {
                    if (this.Modifier2Key != Keys.F1)
                    {
                        if (!this.ModifierIsPressed(state, this.Modifier2Key))
                        {
                            return false;
                        }
                    }
                    else if (!this.UniqueModifierPressed(state, this.Modifier1Key))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Arrow keys and their number-pad counterparts match each other, as do Subtract and
        /// OemMinus, and Add and Oemplus; any other main key matches only itself.
        /// </summary>
        private bool isMainKeyPressed(KeyboardState state)
        {
            if (state[this.MainKey])
            {
                return true;
            }
            if ((this.MainKey == Keys.Up) || (this.MainKey == Keys.NumPad8))
            {
                return (state[Keys.Up] || state[Keys.NumPad8]);
            }
            if ((this.MainKey == Keys.Down) || (this.MainKey == Keys.NumPad2))
            {
                return (state[Keys.Down] || state[Keys.NumPad2]);
            }
            if ((this.MainKey == Keys.Left) || (this.MainKey == Keys.NumPad4))
            {
                return (state[Keys.Left] || state[Keys.NumPad4]);
            }
            if ((this.MainKey == Keys.Right) || (this.MainKey == Keys.NumPad6))
            {
                return (state[Keys.Right] || state[Keys.NumPad6]);
            }
            if (this.MainKey == Keys.Subtract)
            {
                return (state[Keys.Subtract] || state[Keys.OemMinus]);
            }
            return ((this.MainKey == Keys.Add) && (state[Keys.Add] || state[Keys.Oemplus]));
        }

        /// <summary>
        /// Either side's key satisfies a modifier; a key that is not Shift, Ctrl or Alt is never
        /// reported as pressed.
        /// </summary>
        private bool ModifierIsPressed(KeyboardState state, Keys ModifierKey)
        {
            if ((ModifierKey == Keys.LControlKey) || (ModifierKey == Keys.RControlKey))
            {
                return (state[Keys.LControlKey] || state[Keys.RControlKey]);
            }
            if ((ModifierKey == Keys.LShiftKey) || (ModifierKey == Keys.RShiftKey))
            {
                return (state[Keys.LShiftKey] || state[Keys.RShiftKey]);
            }
            return ((ModifierKey == Keys.LMenu) || (ModifierKey == Keys.RMenu)) && (state[Keys.LMenu] || state[Keys.RMenu]);
        }

        /// <summary>
        /// True when no modifier kind other than the given one is held; for a key that is not a
        /// modifier it is always true.
        /// </summary>
        private bool UniqueModifierPressed(KeyboardState state, Keys ModifierKey)
        {
            if ((ModifierKey == Keys.LControlKey) || (ModifierKey == Keys.RControlKey))
            {
                return ((!state[Keys.LShiftKey] && !state[Keys.RShiftKey]) && (!state[Keys.LMenu] && !state[Keys.RMenu]));
            }
            if ((ModifierKey == Keys.LShiftKey) || (ModifierKey == Keys.RShiftKey))
            {
                return ((!state[Keys.LControlKey] && !state[Keys.RControlKey]) && (!state[Keys.LMenu] && !state[Keys.RMenu]));
            }
            return (((ModifierKey != Keys.LMenu) && (ModifierKey != Keys.RMenu)) || ((!state[Keys.LShiftKey] && !state[Keys.RShiftKey]) && (!state[Keys.LControlKey] && !state[Keys.RControlKey])));
        }

        /// <summary>
        /// Pairs every modifier prefix with every allowed main key, grouped by prefix: 6 prefixes
        /// times 21 keys gives 126 entries, and index 21, for example, is "Alt+Up".
        /// </summary>
        public static string[] GetAllowedKeys()
        {
            string[] strArray = new string[] { "Shift", "Alt", "Ctrl", "Ctrl+Shift", "Alt+Shift", "Ctrl+Alt" };
            string[] strArray2 = new string[AllowedKeys.Length * strArray.Length];
            for (int i = 0; i <= (strArray.Length - 1); i++)
            {
                for (int j = 0; j <= (AllowedKeys.Length - 1); j++)
                {
                    strArray2[(i * AllowedKeys.Length) + j] = strArray[i] + "+" + MainKeyToString(AllowedKeys[j]);
                }
            }
            return strArray2;
        }

        public override string ToString()
        {
            if (this.Modifier1Key == Keys.F1)
            {
                return MainKeyToString(this.MainKey);
            }
            if (this.Modifier2Key != Keys.F1)
            {
                return (ModifierKeyToString(this.Modifier1Key) + "+" + ModifierKeyToString(this.Modifier2Key) + "+" + MainKeyToString(this.MainKey));
            }
            return (ModifierKeyToString(this.Modifier1Key) + "+" + MainKeyToString(this.MainKey));
        }

        /// <summary>
        /// Keys other than the six modifier variants give an empty string.
        /// </summary>
        private static string ModifierKeyToString(Keys ModifierKey)
        {
            switch (ModifierKey)
            {
                case Keys.LShiftKey:
                case Keys.RShiftKey:
                    return "Shift";

                case Keys.LControlKey:
                case Keys.RControlKey:
                    return "Ctrl";

                case Keys.LMenu:
                case Keys.RMenu:
                    return "Alt";
            }
            return "";
        }

        /// <summary>
        /// Uses the enumeration name, except that Prior and Next show as PageUp and PageDown.
        /// </summary>
        private static string MainKeyToString(Keys aKey)
        {
            string str = aKey.ToString();
            if ((aKey == Keys.Prior) || (aKey == Keys.Prior))
            {
                str = "PageUp";
            }
            if ((aKey == Keys.Next) || (aKey == Keys.Next))
            {
                str = "PageDown";
            }
            return str;
        }

        /// <summary>
        /// The last field names the main key, and the first and second fields name the modifiers.
        /// Each lookup walks all Keys values and keeps the last match, so a modifier name ends up
        /// as its right-hand key code, which the pressed checks treat the same as the left. Returns
        /// null when the last field matches no key name or names F1; unknown modifier names leave
        /// that slot unset.
        /// </summary>
        public static KeyCombination KeyCombinationFromString(string KeyCombinationString)
        {
            KeyCombination combination = new KeyCombination(Keys.F1);
            string[] strArray = KeyCombinationString.Split(new char[] { '+' });
            foreach (Keys keys in Enum.GetValues(typeof(Keys)))
            {
                if (MainKeyToString(keys) == strArray[strArray.Length - 1])
                {
                    combination.MainKey = keys;
                }
            }
            if (combination.MainKey == Keys.F1)
            {
                return null;
            }
            if (strArray.Length > 1)
            {
                foreach (Keys keys2 in Enum.GetValues(typeof(Keys)))
                {
                    if (ModifierKeyToString(keys2) == strArray[0])
                    {
                        combination.Modifier1Key = keys2;
                    }
                }
                if (strArray.Length > 2)
                {
                    foreach (Keys keys3 in Enum.GetValues(typeof(Keys)))
                    {
                        if (ModifierKeyToString(keys3) == strArray[1])
                        {
                            combination.Modifier2Key = keys3;
                        }
                    }
                }
            }
            return combination;
        }
    }
}
