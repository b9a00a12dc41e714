/*
 * The sink for error lines, taking String.Format-style patterns and arguments.
 */
namespace CodeCompareCmd.Output {
  internal interface IOutput {
    void WriteErrorLine(string format, params object[] args);
  }
}
