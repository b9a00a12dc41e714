/*
 * User-facing text: the usage help for the merge command and the error messages written to
 * standard error, where {0} takes a String.Format argument.
 */
namespace CodeCompareCmd {
  internal static class Strings {
    /// <summary>
    /// Keys match in any case, since Executor upper-cases each one before comparing it with Utils;
    /// a key shown with &lt;path&gt;, &lt;title&gt; or &lt;name&gt; takes the next argument as its
    /// value.
    /// </summary>
    public const string CodeMergeHelp =
      "Usage: CodeMerge.exe /OURFILE <path> /THEIRFILE <path> /MERGEFILE <path> [/BASEFILE <path>] [options]\n" +
      "  /OURFILE, /OF <path>       our version of the file\n" +
      "  /THEIRFILE, /TF <path>     their version of the file\n" +
      "  /BASEFILE, /BF <path>      the common ancestor of both versions\n" +
      "  /MERGEFILE, /MF <path>     the file the merge is written to\n" +
      "  /OURTITLE, /OT <title>     title of our version\n" +
      "  /THEIRTITLE, /TT <title>   title of their version\n" +
      "  /BASETITLE, /BT <title>    title of the base version\n" +
      "  /MERGETITLE, /MT <title>   title of the merge file\n" +
      "  /PASSIVE                   delete our, their and base files once the merge is saved\n" +
      "  /AUTOMERGE, /AM            show the merge in the vertical layout\n" +
      "  /NONINTERACTIVE            merge without the comparison application\n" +
      "  /SC <name>                 name of the calling source control system";

    public const string ErrorInsufficientMergeFiles = "Our, their and merge files must be given.";
    /// <summary>
    /// {0} is the argument as typed, before it was upper-cased.
    /// </summary>
    public const string ErrorUnknownArgument = "Unknown argument: {0}";
    /// <summary>
    /// {0} is the ListenerType, which formats as its name.
    /// </summary>
    public const string ErrorIpcTimeout = "The comparison application did not answer in time ({0} listener).";
    /// <summary>
    /// ShowTimeoutError adds this line when the caller is blocked.
    /// </summary>
    public const string ErrorCallerNotMerged = "The merge was not done.";
    public const string ErrorIpcMissing = "The comparison application is no longer running.";
  }
}
