using System;

namespace UnityShared.IO {
  /// <summary>
  /// An observable setting value that ConfigIO can save and load.
  /// </summary>
  public interface ISetting {
    event Action<object> onChange;
    object BoxedValue { get; set; }
    bool IsDefault { get; }
    Type GetWrappedType();
    object ToLoadedValue(object saved);
    object ToSavedValue(object value);
  }

  public interface ISetting<T> : ISetting {
    T Value { get; set; }
  }
}
