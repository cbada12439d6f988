/*
 * Adapts a reflected property to ISettableMemberInfo in the same way as the field wrapper, so
 * callers treat both alike. Get and Set call the property's accessors with a null index list, so
 * only non-indexed properties fit.
 */
using System;
using System.Reflection;

namespace UnityShared.Common {
  public class PropertyInfoWrapper : ISettableMemberInfo {
    PropertyInfo sourcePropertyInfo;

    public PropertyInfoWrapper(PropertyInfo source) {
      sourcePropertyInfo = source;
      Name = source.Name;
    }

    public T GetAttribute<T>() {
      return Utils.GetAttribute<T>(sourcePropertyInfo);
    }

    public T[] GetAttributes<T>() {
      return Utils.GetAttributes<T>(sourcePropertyInfo);
    }

    public Type MemberType {
      get { return sourcePropertyInfo.PropertyType; }
    }

    public Type DeclaringType {
      get { return sourcePropertyInfo.DeclaringType; }
    }

    public Type ReflectedType {
      get { return sourcePropertyInfo.ReflectedType; }
    }

    public void Set(object ctx, object value) {
      sourcePropertyInfo.SetValue(ctx, value, null);
    }

    public object Get(object ctx) {
      return sourcePropertyInfo.GetValue(ctx, null);
    }

    public void SetNonCollidingName(string prefix) {
      // With prefix "Camera", the name "speed" becomes "Camera.speed"; repeated calls stack
      // prefixes.
      Name = prefix + "." + Name;
    }

    public string Name { get; private set; }
  }
}
