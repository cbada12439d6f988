/*
 * Turns an enum type's values into a typed array by unboxing each element of Enum.GetValues. The
 * int versions need an enum whose underlying type is int, because a boxed enum unboxes only to its
 * own type or that underlying type.
 */
using System;

namespace UnityShared.Common {
  public static class EnumExt {
    public static T[] GetValues<T>() {
      return GetConvertedValues<T>(typeof(T));
    }

    public static int[] GetNumbers<T>() {
      return GetConvertedValues<int>(typeof(T));
    }

    public static int[] GetNumbers(Type t) {
      return GetConvertedValues<int>(t);
    }

    public static T[] GetConvertedValues<T>(Type t) {
      var vals = Enum.GetValues(t);
      var newArr = new T[vals.Length];
      for (int i = 0; i < newArr.Length; i++) {
        newArr[i] = (T)vals.GetValue(i);
      }
      return newArr;
    }
  }
}
