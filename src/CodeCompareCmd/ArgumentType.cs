namespace CodeCompareCmd {
  /// <summary>How ParseArgument took a key: unknown, followed by a value, or standing alone.</summary>
  internal enum ArgumentType {
    NotAnArgument,
    Paired,
    NoArgs
  }
}
