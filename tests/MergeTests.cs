/*
 * Tests a three-way merge run through CompareCommandExecutor, either in-process or as a separate
 * mono process. Each test writes base, ours and theirs files into its own temporary directory,
 * then checks the exit code and merged.txt. Every run fails if it leaves a new directory under the
 * system temp path. Test parallelization is off because that temp-path check, the swap of
 * Console.Error and the external application process would interfere between concurrent tests. In
 * these tests, 0 is a clean or saved merge, 10 a conflict or an unsaved interactive merge, and 2
 * an interactive run with no application.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Devart.CodeCompare;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MergeTests : IDisposable {
  /// <summary>
  /// xUnit creates a new instance for each test, so each test gets a fresh random directory, and
  /// Dispose deletes it recursively.
  /// </summary>
  readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

  public void Dispose() {
    Directory.Delete(_dir, true);
  }

  string PathOf(string name) {
    return Path.Combine(_dir, name);
  }

  /// <summary>Runs the program as its start does and checks that its temporary directory is gone.</summary>
  int Run(params string[] args) {
    return RunLeavingNoTemporaryDirectory(() => new CompareCommandExecutor().Run(args));
  }

  static int RunLeavingNoTemporaryDirectory(Func<int> run) {
    // Set difference of the temp directories before and after the run leaves only those the run
    // created; any leftover fails the assertion.
    string[] before = Directory.GetDirectories(Path.GetTempPath());
    int exitCode = run();
    Assert.Empty(Directory.GetDirectories(Path.GetTempPath()).Except(before));
    return exitCode;
  }

  static Process StartMono(Type program, params string[] args) {
    // The assembly path from CodeBase comes first, and every argument is wrapped in double quotes
    // so paths with spaces survive.
    string arguments = String.Join(" ", new[] { new Uri(program.Assembly.CodeBase).LocalPath }.Concat(args).Select(arg => "\"" + arg + "\""));
    return Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false });
  }

  int Merge(string baseText, string ours, string theirs, Encoding oursEncoding = null, bool interactive = false) {
    File.WriteAllText(PathOf("base.txt"), baseText);
    // Only ours can take another encoding; the default is UTF-8 without a byte order mark, so
    // merged bytes compare directly.
    File.WriteAllText(PathOf("ours.txt"), ours, oursEncoding ?? new UTF8Encoding(false));
    File.WriteAllText(PathOf("theirs.txt"), theirs);
    if (interactive) {
      return RunLeavingNoTemporaryDirectory(delegate {
        // /PASSIVE runs as a child process, so the test can wait for the application's answer for
        // up to 60 seconds.
        Process program = StartMono(typeof(CompareCommandExecutor), "/OF", PathOf("ours.txt"), "/TF", PathOf("theirs.txt"), "/BF", PathOf("base.txt"), "/MF", PathOf("merged.txt"), "/PASSIVE");
        Assert.True(program.WaitForExit(60000));
        return program.ExitCode;
      });
    }
    // Lower-case /of and the long form /TheirFile must be accepted, since this path expects normal
    // results.
    return Run("/of", PathOf("ours.txt"), "/TheirFile", PathOf("theirs.txt"), "/BF", PathOf("base.txt"), "/MF", PathOf("merged.txt"), "/NONINTERACTIVE");
  }

  /// <summary>
  /// A conflict block puts ours under, the base lines as merged, and theirs over.
  /// </summary>
  static string Conflict(string left, string merged, string right) {
    return ">>>>>>>>>>>>>>>>>>>>>>>>> left (under)\n" + left + "------------------------- merged\n" + merged +
      "========================= right (over)\n" + right + "<<<<<<<<<<<<<<<<<<<<<<<<< all\n";
  }

  [Fact]
  public void CleanMergeTakesBothSidesAndTheCommonChangeOnce() {
    // Ours edits l2, drops l7 and appends end; theirs adds top and edits l4; both insert SAME
    // before l9, which appears once.
    int exitCode = Merge("l1\nl2\nl3\nl4\nl5\nl6\nl7\nl8\nl9\n", "l1\nL2\nl3\nl4\nl5\nl6\nl8\nSAME\nl9\nend\n", "top\nl1\nl2\nl3\nL4\nl5\nl6\nl7\nl8\nSAME\nl9\n");

    Assert.Equal(0, exitCode);
    Assert.Equal("top\nl1\nL2\nl3\nL4\nl5\nl6\nl8\nSAME\nl9\nend\n", File.ReadAllText(PathOf("merged.txt")));
  }

  [Fact]
  public void ConflictIsFramedByMarkersBesideTheMergedLines() {
    int exitCode = Merge("a\nb\nc\nd\ne\n", "a\nB1\nc\nd\ne\n", "a\nB2\nc\nd\nE\n");

    // The clashing b edits give a conflict and exit 10, while theirs' separate e to E change lands
    // outside the block.
    Assert.Equal(10, exitCode);
    Assert.Equal("a\n" + Conflict("B1\n", "b\n", "B2\n") + "c\nd\nE\n", File.ReadAllText(PathOf("merged.txt")));
  }

  [Fact]
  public void WithoutBaseTheMergeFileKeepsItsContent() {
    File.WriteAllText(PathOf("ours.txt"), "ours\n");
    File.WriteAllText(PathOf("theirs.txt"), "theirs\n");
    File.WriteAllText(PathOf("merged.txt"), "kept\n");

    // With no base, an existing merge file stays unchanged.
    Assert.Equal(0, Run("/OF", PathOf("ours.txt"), "/TF", PathOf("theirs.txt"), "/MF", PathOf("merged.txt"), "/NONINTERACTIVE"));
    Assert.Equal("kept\n", File.ReadAllText(PathOf("merged.txt")));

    // A missing base file produces an empty new merge file.
    Assert.Equal(0, Run("/OF", PathOf("ours.txt"), "/TF", PathOf("theirs.txt"), "/BF", PathOf("none.txt"), "/MF", PathOf("new.txt"), "/NONINTERACTIVE"));
    Assert.Equal("", File.ReadAllText(PathOf("new.txt")));
  }

  [Theory]
  [InlineData("Our, their and merge files must be given.", "/OF", "ours.txt", "/MF", "merged.txt", "/NONINTERACTIVE")]
  [InlineData("Unknown argument: /OURS", "/OURS", "ours.txt", "/TF", "theirs.txt", "/MF", "merged.txt", "/NONINTERACTIVE")]
  public void BadArgumentsShowTheErrorAndUsage(string error, params string[] args) {
    StringWriter errorOutput = new StringWriter();
    TextWriter standardError = Console.Error;
    Console.SetError(errorOutput);
    try {
      // Arguments containing a dot are file names and are made absolute inside the test directory.
      Assert.NotEqual(0, Run(args.Select(arg => arg.Contains(".") ? PathOf(arg) : arg).ToArray()));
    } finally {
      Console.SetError(standardError);
    }

    Assert.StartsWith(error + Environment.NewLine + "Usage: CodeMerge.exe", errorOutput.ToString());
    Assert.Contains("/NONINTERACTIVE", errorOutput.ToString());
    Assert.False(File.Exists(PathOf("merged.txt")));
  }

  [Theory]
  [InlineData("a\nb\n", "a\nX\nO\nY\nb\n", "a\nX\nT1\nT2\nY\nb\n", 10, "a\nX\n" + ">>>>>>>>>>>>>>>>>>>>>>>>> left (under)\nO\n------------------------- merged\n========================= right (over)\nT1\nT2\n<<<<<<<<<<<<<<<<<<<<<<<<< all\n" + "Y\nb\n")]
  [InlineData("a\nb\nc\nd\ne\n", "a\nc\nd\ne\n", "a\nb\nc\nd\nE\n", 0, "a\nc\nd\nE\n")]
  [InlineData("a\nb\nc\n", "a\nc\n", "a\nc\n", 0, "a\nc\n")]
  [InlineData("a\nb\nc\nd\n", "a\nB\nc\nd\n", "a\nb\nC\nd\n", 10, "a\n" + ">>>>>>>>>>>>>>>>>>>>>>>>> left (under)\nB\n------------------------- merged\nb\nc\n========================= right (over)\nC\n<<<<<<<<<<<<<<<<<<<<<<<<< all\n" + "d\n")]
  [InlineData("", "x\n", "", 0, "x\n")]
  [InlineData("a\nb\n", "a\r\nb\r\n", "a\nB\n", 0, "a\r\nB\r\n")]
  [InlineData("a\r\nb\r\n", "a\nb\n", "a\nB\n", 0, "a\nB\n")]
  public void MergeRules(string baseText, string ours, string theirs, int expectedExitCode, string expected) {
    // Cases: inserts at one spot conflict with an empty merged part; edits on adjacent lines
    // conflict over base b and c; line endings follow ours.
    Assert.Equal(expectedExitCode, Merge(baseText, ours, theirs));
    Assert.Equal(expected, File.ReadAllText(PathOf("merged.txt")));
  }

  [Fact]
  public void EncodingFollowsTheSideThatChangedIt() {
    // Only theirs changes a line, yet the merged bytes keep ours' byte order mark.
    Assert.Equal(0, Merge("a\nb\n", "a\nb\n", "a\nB\n", new UTF8Encoding(true)));

    Assert.Equal(new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes("a\nB\n")), File.ReadAllBytes(PathOf("merged.txt")));
  }

  [Theory]
  [InlineData(0, "a\nb\nc\nd\nE\n")]
  [InlineData(10, null, "close without saving")]
  public void InteractiveMergeEndsWithTheApplicationsAnswer(int expectedExitCode, string expectedMerge, params string[] applicationArgs) {
    Process application = StartMono(typeof(ApplicationHandlerSearcher), applicationArgs);
    try {
      // Waits up to 30 seconds for the separately started application to report itself ready
      // before merging.
      Assert.True(SpinWait.SpinUntil(() => new ApplicationHandlerSearcher().IsHanlderReady(false), 30000));

      Assert.Equal(expectedExitCode, Merge("a\nb\nc\nd\ne\n", "a\nB1\nc\nd\ne\n", "a\nB2\nc\nd\nE\n", interactive: true));
    } finally {
      // Killing in finally keeps the application from outliving a failed test.
      application.Kill();
      application.WaitForExit();
    }

    Assert.Equal(expectedMerge, File.Exists(PathOf("merged.txt")) ? File.ReadAllText(PathOf("merged.txt")) : null);
    // After a saved merge ours.txt is gone; after closing without saving it remains.
    Assert.Equal(expectedMerge == null, File.Exists(PathOf("ours.txt")));
  }

  [Fact]
  public void WithoutApplicationTheInteractiveMergeStopsAtOnce() {
    File.WriteAllText(PathOf("ours.txt"), "ours\n");
    File.WriteAllText(PathOf("theirs.txt"), "theirs\n");

    // Without /NONINTERACTIVE and with no application running, the run exits 2 and writes nothing.
    Assert.Equal(2, Run("/OF", PathOf("ours.txt"), "/TF", PathOf("theirs.txt"), "/MF", PathOf("merged.txt")));
    Assert.False(File.Exists(PathOf("merged.txt")));
  }
}
