/*
 * Writes formatted error lines to standard error, as Console.Error.WriteLine composes them.
 */
using System;

namespace CodeCompareCmd.Output {
  internal sealed class ConsoleOutput : IOutput {
    public void WriteErrorLine(string format, params object[] args) {
      Console.Error.WriteLine(format, args);
    }
  }
}
