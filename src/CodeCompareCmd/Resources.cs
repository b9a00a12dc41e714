/*
 * Texts for the merge wait dialog and its failure messages; those with {0} and {1} are
 * String.Format patterns, and the last one puts its two parts on separate lines.
 */
namespace CodeCompareCmd {
  internal static class Resources {
    public const string CodeMergeWaitTitle = "Merging";
    public const string CodeMergeWaitDescription = "Comparing both versions with the base file...";
    public const string CodeMergeErrorMessageFormat = "The merge failed:\n{0}";
    public const string MergePostProcessorBlocksNotConvertedMessage = "The comparison results have not been converted to blocks.";
    public const string CodeMergeExceptionOufOfMemoryMessageFormat = "Not enough memory to compare the files.";
    public const string CodeMergeExceptionMessageFormat = "{0}\n{1}";
  }
}
