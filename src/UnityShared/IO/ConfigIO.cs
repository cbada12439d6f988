/*
 * Reads and writes JSON settings files by reflecting over a type's public fields, handling only
 * those that hold ISetting objects and keying each by its field name. Load reads the file text
 * from disk or, in ASSET mode, through ResourcesExt. It converts each stored string to the
 * setting's wrapped type and assigns it through BoxedValue, which fires the change event and save
 * callback. Save writes only settings that differ from their defaults and deletes the file when
 * none do. The static isLoading flag blocks a nested Load and makes Save do nothing while a load
 * runs.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;
using SimpleJSON;
using UnityShared.Common;

namespace UnityShared.IO {
  public static class ConfigIO {
    /// <summary>
    /// Holds one setting value with its default; ToLoadedValue and ToSavedValue convert between the
    /// stored and live forms and return the value unchanged unless overridden.
    /// </summary>
    public class GenericSetting<T> : ISetting<T> {
      public event Action<object> onChange;

      protected T value;
      protected T defaultValue;

      Action save;


      public GenericSetting() {
        value = default(T);
      }

      public GenericSetting(Action save) {
        this.save = save;
        value = default(T);
      }

      public GenericSetting(T startVal) {
        // value gets a clone while defaultValue keeps the original object.
        if (startVal is ICloneable) {
          value = (T)((ICloneable)startVal).Clone();
        } else {
          value = startVal;
        }
        defaultValue = startVal;
      }

      public GenericSetting(T startVal, Action save) {
        this.save = save;
        value = startVal;
        defaultValue = startVal;
      }

      public T Value {
        get { return value; }
        set {
          // Assigning an equal value does nothing: onChange and then save run only when the value
          // actually changes.
          if (!object.Equals(this.value, value)) {
            this.value = value;
            if (onChange != null) {
              onChange(value);
            }
            if (save != null) {
              save();
            }
          }
        }
      }

      public object BoxedValue {
        get {
          return value;
        }
        set {
          Value = (T)value;
        }
      }

      public virtual bool IsDefault {
        // Compares saved forms, so a value whose saved form equals the default's counts as
        // default.
        get { return object.Equals(ToSavedValue(value), ToSavedValue(defaultValue)); }
      }

      public Type GetWrappedType() {
        return typeof(T);
      }

      public virtual object ToLoadedValue(object value) {
        return value;
      }

      public virtual object ToSavedValue(object value) {
        return value;
      }
    }

    static bool isLoading = false;

    /// <summary>
    /// Loading static config fields.
    /// </summary>
    public static bool LoadStatic(Type t, string fileName, ConfigIOMode mode = ConfigIOMode.SEND_SETTINGS_EVENT) {
      return Load(t, null, fileName, mode);
    }

    /// <summary>
    /// Saving static config fields.
    /// </summary>
    public static void SaveStatic(Type t, string fileName, ConfigIOMode mode = ConfigIOMode.CLEAR) {
      Save(t, null, fileName, mode);
    }



    /// <summary>
    /// Loading config from object
    /// </summary>
    public static bool Load(object o, string fileName, ConfigIOMode mode = ConfigIOMode.SEND_SETTINGS_EVENT) {
      return Load(o.GetType(), o, fileName, mode);
    }

    /// <summary>
    /// Saving config from object
    /// </summary>
    public static void Save(object o, string fileName, ConfigIOMode mode = ConfigIOMode.CLEAR) {
      Save(o.GetType(), o, fileName, mode);
    }

    /// <summary>
    /// Loading fields from any observable type.
    /// </summary>
    private static bool Load(System.Type t, object instance, string fileName, ConfigIOMode mode = ConfigIOMode.SEND_SETTINGS_EVENT) {
      // Load cannot be nested; every return path below clears the flag, including the catch.
      if (isLoading) {
        throw new System.Exception("Config is already loading.");
      }

      Debug.Log("Loading " + fileName);
      fileName += ".json";

      isLoading = true;

      bool asAsset = (mode & ConfigIOMode.ASSET) == ConfigIOMode.ASSET;
      string configPath = (asAsset)
        ? Utils.GetAbsoluteGamePath(fileName)
        : Utils.GetConfigPath(fileName);

      try {
        string data = string.Empty;
        if (asAsset) {
          data = ResourcesExt.LoadText(configPath);
        } else {
          // A missing file on disk, or empty text from either source, makes Load return false
          // without touching any setting.
          if (!File.Exists(configPath)) {
            isLoading = false;
            return false;
          }
          data = File.ReadAllText(configPath);
        }


        if (data.Length == 0) {
          isLoading = false;
          return false;
        }

        JSONNode node = JSON.Parse(data);

        // Загружать только то что попросили.
        foreach (FieldInfo f in t.GetFields()) {
          string name = f.Name;
          // Fields without a key in the file are skipped and keep their current values.
          JSONNode temp = node[name];

          if (temp == null) {
            continue;
          }

          // instance is null for LoadStatic, which reads static fields.
          object varHolder = f.GetValue(instance);
          if (varHolder is ISetting) {
            // Set value.
            var set = (ISetting)varHolder;
            var tempT = set.GetWrappedType();

            if (!tempT.IsEnum) {
              // For example, an int setting stored as "42" gets Int32Converter, which converts
              // from string and yields 42. Types without such a converter go through
              // Convert.ChangeType with the invariant culture, and enums are parsed from their
              // stored name.
              TypeConverter myConverter = TypeDescriptor.GetConverter(tempT);
              if (myConverter != null && myConverter.CanConvertFrom(typeof(string))) {
                set.BoxedValue = set.ToLoadedValue(myConverter.ConvertFrom(temp.Value));
              } else {
                set.BoxedValue = set.ToLoadedValue(Convert.ChangeType(temp.Value, tempT, CultureInfo.InvariantCulture));
              }
            } else {
              set.BoxedValue = set.ToLoadedValue(Enum.Parse(tempT, temp.Value));
            }
          }

        }

        // The broadcast comes after all fields are set, so receivers see the whole loaded
        // configuration.
        if ((mode & ConfigIOMode.SEND_SETTINGS_EVENT) == ConfigIOMode.SEND_SETTINGS_EVENT) {
          Utils.SendMessageToAll("OnSettingsChanged", "all");
        }
      } catch (System.Exception e) {
        // Any failure, including a bad conversion, is logged and reported as false; settings
        // assigned before the failure keep their new values.
        Debug.LogError(e.Message);
        isLoading = false;
        return false;
      }

      isLoading = false;
      return true;
    }


    /// <summary>
    /// Saving fields from any observable type.
    /// </summary>
    private static void Save(System.Type t, object instance, string fileName, ConfigIOMode mode = ConfigIOMode.CLEAR) {
      // Returning here keeps a save callback, fired by a setting change during Load, from
      // rewriting the file partway through a load.
      if (isLoading) {
        return;
      }

      bool asAsset = (mode & ConfigIOMode.ASSET) == ConfigIOMode.ASSET;

      Debug.Log("Saving " + fileName);
      fileName += ".json";

      string configPath = (asAsset)
        ? Utils.GetAbsoluteGamePath(fileName)
        : Utils.GetConfigPath(fileName);
      try {
        JSONNode node = new JSONClass();
        FieldInfo[] fields = t.GetFields();

        bool isClean = true;
        for (int i = 0; i < fields.Length; i++) {
          FieldInfo f = fields[i];
          string name = f.Name;

          object varHolder = f.GetValue(instance);
          if (varHolder is ISetting) {
            var set = (ISetting)varHolder;
            if (!set.IsDefault) {
              isClean = false;
              // Only non-default settings are stored, as the ToString of their saved form, which
              // is the text Load converts back.
              node[name] = set.ToSavedValue(set.BoxedValue).ToString();
            }
          }
        }

        // With every setting at its default the file is deleted, so a later Load finds no file and
        // leaves the settings as they are.
        if (isClean) {
          if (File.Exists(configPath)) {
            File.Delete(configPath);
          }
        } else {
          File.WriteAllText(configPath, node.ToString(string.Empty));
        }
      } catch (System.Exception e) {
        Debug.LogError(e.Message);
      }
    }
  }
}
