namespace UnityShared.Menu {
  /// <summary>
  /// Which probe a key setting entry starts when submitted.
  /// </summary>
  public enum KeySettingMode {
    KEY_SETTING,
    GAMEPAD,
    GAMEPAD_RAW_CONFIG,
  }
}
