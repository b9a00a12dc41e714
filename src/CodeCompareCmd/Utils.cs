/*
 * The command-line keys the executors compare arguments against: long and short forms for the four
 * files and their titles, standalone switches, and the source control name.
 */
namespace CodeCompareCmd {
  /// <summary>The argument keys, upper case: Executor upper-cases each key before parsing it.</summary>
  internal static class Utils {
    public const string OurFile = "/OURFILE";
    public const string OurFileShort = "/OF";
    public const string TheirFile = "/THEIRFILE";
    public const string TheirFileShort = "/TF";
    public const string MergeFile = "/MERGEFILE";
    public const string MergeFileShort = "/MF";
    public const string BaseFile = "/BASEFILE";
    public const string BaseFileShort = "/BF";
    public const string OurFileTitle = "/OURTITLE";
    public const string OurFileTitleShort = "/OT";
    public const string TheirFileTitle = "/THEIRTITLE";
    public const string TheirFileTitleShort = "/TT";
    public const string MergeFileTitle = "/MERGETITLE";
    public const string MergeFileTitleShort = "/MT";
    public const string BaseFileTitle = "/BASETITLE";
    public const string BaseFileTitleShort = "/BT";
    /// <summary>
    /// These switches appear in the help without a value.
    /// </summary>
    public const string PassiveMode = "/PASSIVE";
    public const string AutoMerge = "/AUTOMERGE";
    public const string AutoMergeShort = "/AM";
    public const string NonIntractiveMode = "/NONINTERACTIVE";
    /// <summary>
    /// The base Executor handles this key itself and stores the next argument as SourceControl; a
    /// trailing /SC leaves it null.
    /// </summary>
    public const string SourceControl = "/SC";
  }
}
