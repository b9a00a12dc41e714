// Stand-in for the common library (namespace Devart.Common): directory enumeration, the current
// user's registry, and the Win32 window placement, which has no window manager to ask under Mono.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Devart.Common {
  public sealed class FileData {
    public FileData(string name) {
      Name = name;
    }

    public string Name { get; private set; }
  }

  public static class FastDirectoryEnumerator {
    /// <summary>The files are listed at once, so they can be deleted while the list is walked.</summary>
    public static IEnumerable<FileData> EnumerateFiles(string directory) {
      List<FileData> files = new List<FileData>();
      foreach (string path in Directory.GetFiles(directory))
        files.Add(new FileData(Path.GetFileName(path)));
      return files;
    }
  }

  public static class RegistryHelper {
    /// <summary>The value under the current user's key, or null when the key or value is missing.</summary>
    public static object LoadUserValue(string keyName, string valueName) {
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName)) {
        return key == null ? null : key.GetValue(valueName);
      }
    }
  }

  public static class NativeMethods {
    public struct WINDOWPLACEMENT {
      public int rcNormalPosition_left;
      public int rcNormalPosition_top;
      public int rcNormalPosition_right;
      public int rcNormalPosition_bottom;
    }
  }

  public static class UnsafeNativeMethods {
    /// <summary>There is no Win32 window manager under Mono, so no placement is ever found.</summary>
    public static bool GetWindowPlacement(IntPtr handle, ref NativeMethods.WINDOWPLACEMENT placement) {
      return false;
    }
  }
}
