/*
 * Adapts a reflected field to ISettableMemberInfo, so fields and properties can be read, written
 * and queried for attributes the same way. Get and Set pass ctx to the field, and ctx is null for
 * static fields.
 */
using System;
using System.Reflection;

namespace UnityShared.Common {
  public class FieldInfoWrapper : ISettableMemberInfo {
    FieldInfo sourceFieldInfo;

    public FieldInfoWrapper(FieldInfo source) {
      sourceFieldInfo = source;
      Name = source.Name;
    }

    public T GetAttribute<T>() {
      return Utils.GetAttribute<T>(sourceFieldInfo);
    }

    public T[] GetAttributes<T>() {
      return Utils.GetAttributes<T>(sourceFieldInfo);
    }

    public Type MemberType {
      get { return sourceFieldInfo.FieldType; }
    }

    public Type DeclaringType {
      get { return sourceFieldInfo.DeclaringType; }
    }

    public Type ReflectedType {
      get { return sourceFieldInfo.ReflectedType; }
    }

    public void Set(object ctx, object value) {
      sourceFieldInfo.SetValue(ctx, value);
    }

    public object Get(object ctx) {
      return sourceFieldInfo.GetValue(ctx);
    }

    public void SetNonCollidingName(string prefix) {
      // With prefix "Camera", the name "speed" becomes "Camera.speed"; each further call adds
      // another prefix.
      Name = prefix + "." + Name;
    }

    public string Name { get; private set; }
  }
}
