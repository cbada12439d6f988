using System;

namespace UnityShared.Common {
  /// <summary>
  /// A field or a property that the level editor can read and set alike.
  /// </summary>
  public interface ISettableMemberInfo {
    string Name { get; }
    Type MemberType { get; }
    Type DeclaringType { get; }
    Type ReflectedType { get; }
    object Get(object ctx);
    void Set(object ctx, object value);
    T GetAttribute<T>();
    T[] GetAttributes<T>();
    void SetNonCollidingName(string prefix);
  }
}
