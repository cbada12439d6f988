/*
 * Loads bytes, text or a texture from a path or URL through Unity's WWW, blocks the caller until
 * the request finishes, and turns any request error into an exception.
 */
using System;
using UnityEngine;

namespace UnityShared.IO {
  public static class ResourcesExt {
    public static byte[] LoadBin(string streamingPath) {      
      var ww = LoadSync(ref streamingPath);
      return ww.bytes;
    }

    public static string LoadText(string streamingPath) {
      var ww = LoadSync(ref streamingPath);
      return ww.text;
    }

    public static Texture2D LoadTexture(string streamingPath) {
      var ww = LoadSync(ref streamingPath);
      return ww.texture;    
    }

    private static WWW LoadSync(ref string streamingPath) {      
      if (!streamingPath.Contains(@"://")) {
        streamingPath = @"file://" + streamingPath;
      }
      
      var ww = new WWW(streamingPath);
      if (ww == null) {
        throw new Exception("Unknown error.");
      }

      // Сунхронно ждем окончание
      while (!ww.isDone) { }

      // Both a null and an empty error string count as success.
      if (ww.error != null && ww.error.Length > 0) {
        throw new Exception(ww.error);
      }

      return ww;
    }

  }
}
