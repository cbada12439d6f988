namespace UnityShared.Input {
  /// <summary>
  /// How a key binding is polled: held (the default), or only on the frame it goes down or up.
  /// </summary>
  public enum KeyPollMode {
    IS_PRESSED = 0,
    IS_DOWN,
    IS_UP,
  }
}
