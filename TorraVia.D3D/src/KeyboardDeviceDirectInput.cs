/*
 * Wraps a DirectInput keyboard device and models key combinations of one main key plus up to two
 * modifiers, which are tested against a KeyboardState snapshot, turned into text and parsed back
 * from text. Key.F1 serves throughout as the "not set" marker, so F1 itself can never be bound.
 * InitializeKeyboard must run before the device is polled, and FreeKeyboard releases it again.
 * GetAllowedKeys builds the list of bindable combination names, and KeyCombinationFromString turns
 * such a name, or a ToString result, back into an object.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace TorraVia.D3D {
    public class KeyboardDeviceDirectInput {
        /// <summary>
        /// Null until InitializeKeyboard succeeds and again after FreeKeyboard.
        /// </summary>
        public Device inputDeviceKeyboard = null;
        /// <summary>
        /// Grows by one character per qualifying UpdateInputNumberString call and is never cleared
        /// here.
        /// </summary>
        public string InputNumberString = "";

        /// <summary>
        /// Freeing first lets this be called repeatedly without leaking an earlier device. With
        /// Foreground plus NonExclusive, the device gives data only while the parent has focus, and
        /// other programs can still read the keyboard.
        /// </summary>
        public bool InitializeKeyboard(System.Windows.Forms.Control parent) {
            try {
                FreeKeyboard();

                inputDeviceKeyboard = new Device(SystemGuid.Keyboard);
                inputDeviceKeyboard.SetDataFormat(DeviceDataFormat.Keyboard);
                inputDeviceKeyboard.SetCooperativeLevel(parent, CooperativeLevelFlags.Foreground | CooperativeLevelFlags.NonExclusive);
            } catch (Exception exp) {
                // Only failures while creating or configuring the device are wrapped here; an
                // exception from Acquire below reaches the caller unwrapped.
                throw new Exception("Unable to initialise Direct Input for keyboard. " + exp.Message);
            }

            //acquire the first instance of the keyboard
            inputDeviceKeyboard.Acquire();
            // There is no false path: the method either returns true or throws.
            return true;
        }

        /// <summary>
        /// Safe to call when no device exists, because the null check makes a second call a no-op.
        /// </summary>
        public void FreeKeyboard() {
            if (null != inputDeviceKeyboard) {
                inputDeviceKeyboard.Unacquire();
                inputDeviceKeyboard.Dispose();
                inputDeviceKeyboard = null;
            }
        }

        /// <summary>
        /// Only the zero keys are handled, from either the main row or the number pad. Each call
        /// made while the key is held appends another "0".
        /// </summary>
        public void UpdateInputNumberString(KeyboardState state) {
            if (state[Key.D0] || state[Key.NumPad0])
                InputNumberString += "0";
        }
    }


    public class KeyCombinationDirectInput {
        /// <summary>
        /// F1 in any of these three fields means "unset", so the shorter constructors leave the
        /// unused modifiers empty.
        /// </summary>
        private Key mainKey = Key.F1;
        private Key modifier1Key = Key.F1;
        private Key modifier2Key = Key.F1;

        //constructors
        public KeyCombinationDirectInput(Key MainKey, Key Modifier1Key, Key Modifier2Key) {
            mainKey = MainKey;
            modifier1Key = Modifier1Key;
            modifier2Key = Modifier2Key;
        }
        public KeyCombinationDirectInput(Key MainKey, Key Modifier1Key) {
            mainKey = MainKey;
            modifier1Key = Modifier1Key;
        }
        public KeyCombinationDirectInput(Key MainKey) {
            mainKey = MainKey;
        }
        /// <summary>
        /// Copies the same three fields as SetFrom.
        /// </summary>
        public KeyCombinationDirectInput(KeyCombinationDirectInput fromKey) {
            mainKey = fromKey.mainKey;
            modifier1Key = fromKey.modifier1Key;
            modifier2Key = fromKey.modifier2Key;
        }

        //functions:
        public bool IsPressed(KeyboardState state) {
            // A combination parsed or built without a real main key never matches.
            if (mainKey == Key.F1)
                return false;

            // Minus and Subtract count as one key, as do Add and Equals, so either physical key
            // matches the binding.
            if (mainKey == Key.Minus || mainKey == Key.Subtract) {
                //minus is on both, both are acceptable
                if (!state[Key.Minus] && !state[Key.Subtract])
                    return false;
            } else if (mainKey == Key.Add || mainKey == Key.Equals) {
                if (!state[Key.Add] && !state[Key.Equals])
                    return false;
            } else {
                if (state[mainKey] == false)
                    return false;
            }

            //main key is pressed, now check the modifiers
            if (modifier1Key != Key.F1 && !ModifierIsPressed(state, modifier1Key))
                return false;

            // With two modifiers, a third held modifier is not checked. With one modifier, a
            // second is rejected: Ctrl+UpArrow fails while Shift is also down. With no modifier,
            // UniqueModifierPressed gets F1 and returns true, so extra modifiers are allowed.
            if (modifier2Key != Key.F1) {
                if (!ModifierIsPressed(state, modifier2Key))
                    return false;
            } else {
                //check that there are no other unwanted modifiers 
                if (!UniqueModifierPressed(state, modifier1Key))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Left and right keys are interchangeable. A key that is not Ctrl, Shift or Alt returns
        /// false, so such a key in a modifier slot makes the combination never match.
        /// </summary>
        private bool ModifierIsPressed(KeyboardState state, Key ModifierKey) {
            //OR [left/right]
            if (ModifierKey == Key.LeftControl || ModifierKey == Key.RightControl)
                return state[Key.LeftControl] || state[Key.RightControl];

            if (ModifierKey == Key.LeftShift || ModifierKey == Key.RightShift)
                return state[Key.LeftShift] || state[Key.RightShift];

            if (ModifierKey == Key.LeftAlt || ModifierKey == Key.RightAlt) {
                return state[Key.LeftAlt] || state[Key.RightAlt];
            } else {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when neither of the two other modifier families is held. It returns
        /// true outright for F1 or any non-modifier key.
        /// </summary>
        private bool UniqueModifierPressed(KeyboardState state, Key ModifierKey) {
            //Negation [left and right and the other two others]
            if (ModifierKey == Key.LeftControl || ModifierKey == Key.RightControl)
                return !(state[Key.LeftShift] ||
                    state[Key.RightShift] ||
                    state[Key.LeftAlt] ||
                    state[Key.RightAlt]);

            if (ModifierKey == Key.LeftShift || ModifierKey == Key.RightShift)
                return !(state[Key.LeftControl] ||
                    state[Key.RightControl] ||
                    state[Key.LeftAlt] ||
                    state[Key.RightAlt]);

            if (ModifierKey == Key.LeftAlt || ModifierKey == Key.RightAlt) {
                return !(state[Key.LeftShift] ||
                    state[Key.RightShift] ||
                    state[Key.LeftControl] ||
                    state[Key.RightControl]);
            } else {
                return true;
            }
        }


        /// <summary>
        /// Returns 21 main keys × 6 modifier strings = 126 names, grouped by modifier.
        /// </summary>
        public static string[] GetAllowedKeys() {
            //allowed main keys = arrow keys
            //allowed main keys = Number pad keys
            Key[] MainKeys = new Key[] {
                Key.UpArrow,
                Key.LeftArrow,
                Key.DownArrow,
                Key.RightArrow,
                Key.PageUp,
                Key.PageDown,
                Key.Insert,
                Key.Delete,
                Key.NumPad0,
                Key.NumPad1,
                Key.NumPad2,
                Key.NumPad3,
                Key.NumPad4,
                Key.NumPad5,
                Key.NumPad6,
                Key.NumPad7,
                Key.NumPad8,
                Key.NumPad9,
                Key.Add,
                Key.Subtract,
                Key.Multiply
            };
            string[] Modifiers = new string[] {
                "Shift",
                "Alt",
                "Control",
                "Control+Shift",
                "Alt+Shift",
                "Control+Alt"
            };

            string[] KeyNames = new string[MainKeys.Length * Modifiers.Length];
            for (int i = 0; i < Modifiers.Length; i++) {
                for (int j = 0; j < MainKeys.Length; j++)//one modifier at a time, each main key
                {
                    // Entry i*21+j pairs modifier i with main key j. For example, i=1, j=0 gives
                    // index 21: "Alt+" followed by the enum name of UpArrow.
                    KeyNames[i * MainKeys.Length + j] = Modifiers[i] + "+" + MainKeys[j].ToString();
                }
            }

            return KeyNames;
        }

        //copy all private members
        public void SetFrom(KeyCombinationDirectInput fromKey) {
            mainKey = fromKey.mainKey;
            modifier1Key = fromKey.modifier1Key;
            modifier2Key = fromKey.modifier2Key;
        }

        /// <summary>
        /// Produces "Ctrl", "Shift" or "Alt" prefixes joined by "+". For example, LeftControl with
        /// UpArrow and no second modifier gives "Ctrl+" followed by the main key name, which
        /// KeyCombinationFromString reads back.
        /// </summary>
        public override string ToString() {
            if (modifier1Key != Key.F1) {
                if (modifier2Key != Key.F1) {
                    return ModifierKeyToString(modifier1Key) + "+" + ModifierKeyToString(modifier2Key) + "+" + mainKey.ToString();
                }
                return ModifierKeyToString(modifier1Key) + "+" + mainKey.ToString();
            }
            return mainKey.ToString();
        }

        private static string ModifierKeyToString(Key ModifierKey) {
            if (ModifierKey == Key.LeftControl || ModifierKey == Key.RightControl)
                return "Ctrl";
            if (ModifierKey == Key.LeftShift || ModifierKey == Key.RightShift)
                return "Shift";
            if (ModifierKey == Key.LeftAlt || ModifierKey == Key.RightAlt) {
                return "Alt";
            }
            // An empty string is returned for any key outside the three modifier families.
            return "";
        }

        /// <summary>
        /// The last "+"-separated part is the main key name. If no enum name matches it, the method
        /// returns null instead of a combination.
        /// </summary>
        public static KeyCombinationDirectInput KeyCombinationFromString(string KeyCombinationString) {
            KeyCombinationDirectInput result = new KeyCombinationDirectInput(Key.F1);

            string[] kcstrings = KeyCombinationString.Split('+');
            // The final part is excluded, so only modifier positions are renamed.
            for (int i = 0; i < kcstrings.Length - 1; i++) if (kcstrings[i] == "Control") kcstrings[i] = "Ctrl";

            // When several enum values share a name, the last one enumerated is kept.
            foreach (Key keycode in Enum.GetValues(typeof(Key)))if (keycode.ToString() == kcstrings[kcstrings.Length - 1]) {
                    result.mainKey = keycode;
                }
            if (result.mainKey == Key.F1)
                return null;

            //check for modifiers
            if (kcstrings.Length > 1) {
                // Modifier text must be "Ctrl", "Shift" or "Alt" as produced by
                // ModifierKeyToString; "Control" from GetAllowedKeys is read as "Ctrl" above. The
                // last matching enum value wins, so only one of the left/right keys is stored,
                // which is enough since both sides are checked when pressed.
                foreach (Key keycode in Enum.GetValues(typeof(Key)))if (ModifierKeyToString(keycode) == kcstrings[0]) {
                        result.modifier1Key = keycode;
                    }
                // Only the first two modifier parts are read; with four or more parts, everything
                // between the second modifier and the main key is ignored.
                if (kcstrings.Length > 2) {
                    foreach (Key keycode in Enum.GetValues(typeof(Key)))if (ModifierKeyToString(keycode) == kcstrings[1]) {
                            result.modifier2Key = keycode;
                        }
                }
            }
            return result;
        }

    }
}
