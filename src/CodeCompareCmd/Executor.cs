using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;
using Devart.CodeCompare;
using Devart.Common.Ipc;
using Devart.Shell.Compare;

namespace CodeCompareCmd {
  /// <summary>
  /// Runs one invocation: parses the arguments, validates them, performs the command and always
  /// terminates. When a listener was created and answered, its OnFinishWait result is the exit code.
  /// </summary>
  internal abstract class Executor {
    const int ExitInvalidArguments = 10;

    protected string _temporaryCompareDirectory;
    int? _finishWaitResult;

    protected Executor() {
      Prompt = true;
      HandlerSearcher = new ApplicationHandlerSearcher();
    }

    protected abstract string Help { get; }
    protected bool Prompt { get; set; }
    protected IHandlerSearcher HandlerSearcher { get; private set; }
    protected string SourceControl { get; private set; }

    /// <summary>The calling program waits until this process ends.</summary>
    protected bool BlockedCaller {
      get { return true; }
    }

    /// <summary>A blocked caller needs the application's answer, which comes to a listener.</summary>
    protected bool NeedToCreateListener {
      get { return BlockedCaller; }
    }

    public int Run(string[] args) {
      try {
        for (int i = 0; i < args.Length; i++) {
          string val = i + 1 < args.Length ? args[i + 1] : null;
          ArgumentType type = ParseArgument(args[i].ToUpperInvariant(), val);
          if (type == ArgumentType.NotAnArgument) {
            ShowErrorWithHelp(String.Format(Strings.ErrorUnknownArgument, args[i]));
            return ExitInvalidArguments;
          }
          if (type == ArgumentType.Paired)
            i++;
        }
        if (!ValidateParameters())
          return ExitInvalidArguments;

        int exitCode = Perform();
        return _finishWaitResult ?? exitCode;
      } finally {
        Terminate();
      }
    }

    protected virtual ArgumentType ParseArgument(string key, string val) {
      if (key == Utils.SourceControl) {
        SourceControl = val;
        return ArgumentType.Paired;
      }
      return ArgumentType.NotAnArgument;
    }

    protected abstract ComparedItemInfo[] GetAllComparedItems();
    protected abstract string[] GetPotentialVSProjectItems();
    protected abstract bool ValidateParameters();
    protected abstract int Perform();
    protected abstract int OnFinishWait(string path);

    protected virtual void Terminate() {
    }

    /// <summary>
    /// Opens a pipe for the application's answer, the path of the saved merge. The answer is handed
    /// to the message loop, which runs OnFinishWait and then ends.
    /// </summary>
    protected PipeIdentifier InitializeListener() {
      PipeIdentifier identifier = new PipeIdentifier("CodeMerge." + Guid.NewGuid().ToString("N"));
      SynchronizationContext messageLoop = new WindowsFormsSynchronizationContext();
      NamedPipeServerStream pipe = new NamedPipeServerStream(identifier.PipeName, PipeDirection.In);
      Thread listener = new Thread(delegate() {
        pipe.WaitForConnection();
        string path;
        using (StreamReader reader = new StreamReader(pipe))
          path = reader.ReadToEnd();
        messageLoop.Post(delegate {
          _finishWaitResult = OnFinishWait(path);
          Application.ExitThread();
        }, null);
      });
      listener.IsBackground = true;
      listener.Start();
      return identifier;
    }

    /// <summary>A path for the named file with the given extension in this run's temporary directory.</summary>
    protected string GetTemporaryFilePath(string name, string ext) {
      if (_temporaryCompareDirectory == null) {
        _temporaryCompareDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(_temporaryCompareDirectory);
      }
      return Path.Combine(_temporaryCompareDirectory, Path.ChangeExtension(Path.GetFileName(name), ext));
    }

    protected ComparedItemInfo ValidateComparedItem(ComparedItemInfo item, string sourceControl, bool supported) {
      item.ConflictBlocks = new System.Collections.Generic.List<ConflictBlock>();
      return item;
    }

    protected void ShowErrorWithHelp(string message) {
      ProcessHelper.Output.WriteErrorLine("{0}", message);
      ProcessHelper.Output.WriteErrorLine("{0}", Help);
    }
  }
}
