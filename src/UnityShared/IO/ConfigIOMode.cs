using System;

namespace UnityShared.IO {
  [Flags]
  public enum ConfigIOMode {
    NONE = 0,
    CLEAR = 0,
    /// <summary>Read or write under StreamingAssets/Game/ instead of the persistent data path.</summary>
    ASSET = 1,
    /// <summary>After a load, send "OnSettingsChanged" to every GameObject.</summary>
    SEND_SETTINGS_EVENT = 2,
  }
}
