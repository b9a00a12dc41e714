/*
 * Returns the compare executor's exit code for the given arguments.
 */
using System;

internal static class Program {
  /// <summary>
  /// Windows Forms message loops and dialogs need a single-threaded apartment.
  /// </summary>
  [STAThread]
  static int Main(string[] args) {
    return new CompareCommandExecutor().Run(args);
  }
}
