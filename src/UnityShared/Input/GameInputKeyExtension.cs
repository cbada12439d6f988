/*
 * Maps the four face-button codes to the one-letter labels A, B, X and Y; every other key code
 * falls back to its enum name.
 */
namespace UnityShared.Input {
  public static class GameInputKeyExtension
  {
    public static string ToFriendlyString(this GameKeyCode code) {
      switch (code) {
        case GameKeyCode.BtnA:
          return "A";
        case GameKeyCode.BtnB:
          return "B";
        case GameKeyCode.BtnX:
          return "X";
        case GameKeyCode.BtnY:
          return "Y";
        default:
          return code.ToString();
      }
    }
  }
}
