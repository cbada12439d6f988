/*
 * Holds the ordered key codes of one binding and converts it to and from text made of GameKeyCode
 * names joined by '+'. The explicit string operators do that work for ToString and for
 * GameKeyGroupConverter, through which TypeConverter-based code reads and writes groups as
 * strings. Equality and hashing go by the codes in order, so A+S and S+A are different groups.
 */
using System;
using System.Text;
using System.ComponentModel;

namespace UnityShared.Input {
    [TypeConverter(typeof(GameKeyGroupConverter))]
    public class GameKeyGroup : ICloneable {
        public GameKeyCode[] keyCodes = new GameKeyCode[0];

        /// <summary>
        /// Copies the given codes, so later changes to the caller's array do not reach the group;
        /// with no arguments the group is empty.
        /// </summary>
        public GameKeyGroup(params GameKeyCode[] codes) {
            this.keyCodes = new GameKeyCode[codes.Length];
            Array.Copy(codes, this.keyCodes, codes.Length);
        }
        public override string ToString () {
            return (string)this;
        }
        public string DisplayCodes() {
            var builder = new StringBuilder();
            for(var i = 0; i < keyCodes.Length; i++) {
                // Each code is written as its name, its numeric value in parentheses and a
                // trailing space.
                builder.Append(keyCodes[i].ToString() + "(" + (int)keyCodes[i] + ") ");
            }
            return builder.ToString();
        }
        /// <summary>
        /// Equals compares the codes in order, and the hash is taken from the same codes, so two
        /// equal groups land in the same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            // Starts from the count and folds in each code with factor 31: codes [x, y] give (2 *
            // 31 + x) * 31 + y.
            var hash = keyCodes.Length;
            for(var i = 0; i < keyCodes.Length; i++) {
                hash = hash * 31 + (int)keyCodes[i];
            }
            return hash;
        }
        public override bool Equals (object obj) {
            if(obj is GameKeyGroup) {
                var g = (GameKeyGroup)obj;
                if(g.keyCodes.Length != keyCodes.Length) {
                    return false;
                }
                for(var i = 0; i < keyCodes.Length; i++) {
                    if(keyCodes[i] != g.keyCodes[i]) {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        public string ToString (IFormatProvider provider) {
            return (string)this;
        }
        /// <summary>
        /// The copy gets its own array, so editing one group's codes leaves the other unchanged.
        /// </summary>
        public object Clone () {
            var g = new GameKeyGroup();
            g.keyCodes = new GameKeyCode[keyCodes.Length];
            for(var i = 0; i < keyCodes.Length; i++) {
                g.keyCodes[i] = keyCodes[i];
            }
            return g;
        }
        /// <summary>
        /// Splits on '+' and parses each part as a GameKeyCode name; if any part fails, an empty
        /// string included, the whole result is an empty group rather than an exception.
        /// </summary>
        public static explicit operator GameKeyGroup (string str) {
            var vals = str.Split('+');
            try {
                var group = new GameKeyGroup();
                group.keyCodes = new GameKeyCode[vals.Length];
                for(var i = 0; i < vals.Length; i++) {
                    group.keyCodes[i] = (GameKeyCode)Enum.Parse(typeof(GameKeyCode), vals[i]);
                }
                return group;
            } catch(Exception) {
                return new GameKeyGroup();
            }
        }
        /// <summary>
        /// Joins the enum names with '+', the format the string-to-group operator reads back.
        /// </summary>
        public static explicit operator string (GameKeyGroup group) {
            var vals = new string[group.keyCodes.Length];
            for(var i = 0; i < vals.Length; i++) {
                vals[i] = group.keyCodes[i].ToString();
            }
            return string.Join("+", vals);
        } 
        public string ToFriendlyString() {
            var vals = new string[keyCodes.Length];
            for(var i = 0; i < vals.Length; i++) {
                vals[i] = keyCodes[i].ToFriendlyString();
            }
            return string.Join("+", vals);
        }
    }
    public class GameKeyGroupConverter : TypeConverter {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            return typeof(string).Equals(destinationType);
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            return typeof(string).Equals(sourceType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
            // Only an exact GameKeyGroup converted to string is handled; anything else gives null.
            if (typeof(string).Equals(destinationType) && value.GetType() == typeof(GameKeyGroup)) {
                return value.ToString();
            }
            return null;
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
            if (value.GetType() == typeof(string)) {
                return (GameKeyGroup)((string)value);
            }
            return null;
        }
    }
}
