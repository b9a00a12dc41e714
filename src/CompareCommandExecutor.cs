/*
 * Runs a merge from the command line. It gathers our, their, merge and base files from arguments,
 * points the merge file at a temporary copy and builds the starting result, either by a three-way
 * merge or from the existing merge file. Without prompting it copies the result back and exits by
 * conflict count; otherwise it sends a merge command to a found handler and waits. OnFinishWait
 * copies the resolved file back to the caller's path, and Terminate removes the temporary
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CodeCompareCmd;
using Devart.CodeCompare.Ipc;
using Devart.Common.Ipc;
using Devart.Shell.Compare;

internal sealed class CompareCommandExecutor : CodeCompareCmd.Executor {
  const int ExitSuccess = 0;
  /// <summary>
  /// Returned when no handler is found, the IPC send times out, or the send fails.
  /// </summary>
  const int ExitHandlerNotFound = 2;
  const int ExitFailure = 10;

  bool _passiveMode;
  bool _autoMerge;
  ComparedItemInfo _ourFile = ComparedItemInfo.Empty;
  ComparedItemInfo _theirFile = ComparedItemInfo.Empty;
  ComparedItemInfo _mergeFile = ComparedItemInfo.Empty;
  ComparedItemInfo _baseFile = ComparedItemInfo.Empty;
  ComparedItemInfo _originalMergeFile = ComparedItemInfo.Empty;

  protected override string Help {
    get { return Strings.CodeMergeHelp; }
  }

  protected override ArgumentType ParseArgument(string key, string val) {
    // The base parser gets the first chance; only keys it does not recognise are matched here.
    ArgumentType typeValue = base.ParseArgument(key, val);
    if (typeValue != ArgumentType.NotAnArgument)
      return typeValue;

    switch (key) {
      // File options store an absolute path and a role; title options store only a display title.
      // Each returns Paired, so it consumes a value, while the flags return NoArgs.
      case Utils.OurFile:
      case Utils.OurFileShort:
        _ourFile.FileName = System.IO.Path.GetFullPath(val);
        _ourFile.Type = ComparedItemType.OriginalVersion;
        return ArgumentType.Paired;
      case Utils.TheirFile:
      case Utils.TheirFileShort:
        _theirFile.FileName = System.IO.Path.GetFullPath(val);
        _theirFile.Type = ComparedItemType.VCS;
        return ArgumentType.Paired;
      case Utils.MergeFile:
      case Utils.MergeFileShort:
        _mergeFile.FileName = System.IO.Path.GetFullPath(val);
        _mergeFile.Type = ComparedItemType.EditedVersion;
        return ArgumentType.Paired;
      case Utils.BaseFile:
      case Utils.BaseFileShort:
        _baseFile.FileName = System.IO.Path.GetFullPath(val);
        _baseFile.Type = ComparedItemType.Base;
        return ArgumentType.Paired;
      case Utils.OurFileTitle:
      case Utils.OurFileTitleShort:
        _ourFile.Title = val;
        return ArgumentType.Paired;
      case Utils.TheirFileTitle:
      case Utils.TheirFileTitleShort:
        _theirFile.Title = val;
        return ArgumentType.Paired;
      case Utils.MergeFileTitle:
      case Utils.MergeFileTitleShort:
        _mergeFile.Title = val;
        return ArgumentType.Paired;
      case Utils.BaseFileTitle:
      case Utils.BaseFileTitleShort:
        _baseFile.Title = val;
        return ArgumentType.Paired;
      case Utils.PassiveMode:
        _passiveMode = true;
        return ArgumentType.NoArgs;
      case Utils.AutoMerge:
      case Utils.AutoMergeShort:
        _autoMerge = true;
        return ArgumentType.NoArgs;
      case Utils.NonIntractiveMode:
        Prompt = false;
        return ArgumentType.NoArgs;
    }
    return ArgumentType.NotAnArgument;
  }

  protected override ComparedItemInfo[] GetAllComparedItems() {
    return new ComparedItemInfo[] {_ourFile, _theirFile, _mergeFile, _baseFile};
  }

  /// <summary>
  /// Only the our and their paths are offered, not the merge or base files.
  /// </summary>
  protected override string[] GetPotentialVSProjectItems() {
    return new string[] {_ourFile.FileName, _theirFile.FileName};
  }

  protected override int Perform() {
    // When prompting, failing the handler search ends here before any temporary file is made.
    if (Prompt && !HandlerSearcher.IsHandlerFound)
      return ExitHandlerNotFound;

    bool raiseMessageLoop = true;
    // The caller's merge path is kept in _originalMergeFile while _mergeFile is pointed at a
    // temporary copy; OnFinishWait and the non-interactive branch swap them back before copying
    // the result out.
    _originalMergeFile = _mergeFile;

    string ext = _mergeFile.LangExt;
    if (string.IsNullOrEmpty(ext))
      ext = System.IO.Path.GetExtension(_mergeFile.FileName);
    // The temporary copy keeps the language extension, or else the merge file's own extension.
    _mergeFile.FileName = GetTemporaryFilePath(_mergeFile.FileName, ext);

    if (string.IsNullOrEmpty(_mergeFile.Title))
      _mergeFile.Title = System.IO.Path.GetFileName(_originalMergeFile.FileName);

    IpcResult support = 0;
    // Support flags stay zero when not prompting or when the handler is not ready, so the support
    // flag passed to each ValidateComparedItem call is false.
    if (Prompt && HandlerSearcher.IsHanlderReady(false))
      support = ProcessHelper.CheckFileSupport(HandlerSearcher.FoundHandler);

    ComparedItemInfo ourFile = ValidateComparedItem(_ourFile, SourceControl, (support & IpcResult.OurFileSupported) != 0);
    ComparedItemInfo theirFile = ValidateComparedItem(_theirFile, SourceControl, (support & IpcResult.TheirFileSupported) != 0);
    ComparedItemInfo mergeFile = ValidateComparedItem(_mergeFile, SourceControl, (support & IpcResult.MergeFileSupported) != 0);
    ComparedItemInfo baseFile = ValidateComparedItem(_baseFile, SourceControl, (support & IpcResult.BaseFileSupported) != 0);

    // Arguments go in as their, our, base, merge, but Create3Way's parameters take them in that
    // order by name.
    if (!Create3Way(theirFile, ourFile, baseFile, mergeFile))
      return ExitFailure;

    if (!Prompt) {
      _mergeFile = _originalMergeFile;
      CopyMergedFileToOriginal(mergeFile.FileName);
      // Non-interactive mode never contacts the handler: exit 0 only when the merge recorded no
      // conflict blocks, otherwise 10.
      return mergeFile.ConflictBlocks.Count == 0 ? ExitSuccess : ExitFailure;
    }

    if (!HandlerSearcher.IsHanlderReady(true))
      return ExitHandlerNotFound;

    PipeIdentifier listenerIdentifier = null;
    if (NeedToCreateListener) {
      listenerIdentifier = InitializeListener();
    }

    ComparisonLayout layout = ComparisonLayout.Horizontal;
    // Auto-merge selects the vertical layout; otherwise it is horizontal.
    if (_autoMerge)
      layout = ComparisonLayout.Vertical;

    IpcCommand command = new IpcCommand(IpcCommandType.Merge, listenerIdentifier, raiseMessageLoop);
    command.SourceControl = SourceControl;
    // Slot order is our, merge, their, base, which places the merge result between the two inputs.
    command.Items[0] = ourFile;
    command.Items[1] = mergeFile;
    command.Items[2] = theirFile;
    command.Items[3] = baseFile;
    command.Layout = layout;

    IpcResult ret = IPCService.Instance.Send(HandlerSearcher.FoundHandler, command, 20000, true);
    if (ret == IpcResult.IPCServiceTimeout) {
      // Without a listener there is no listener type to report, so the default one is shown.
      ProcessHelper.ShowTimeoutError(listenerIdentifier != null ? listenerIdentifier.ListenerType : default(ListenerType), BlockedCaller);
      return ExitHandlerNotFound;
    }
    if (ret != IpcResult.OK) {
      if (ret == IpcResult.IPCServiceMissing)
        ProcessHelper.ShowIpcError();
      return ExitHandlerNotFound;
    }
    if (listenerIdentifier != null)
      Application.Run();

    return ExitSuccess;
  }

  protected override bool ValidateParameters() {
    // Our, their and merge files are required; a base file named but missing on disk is dropped,
    // which makes Create3Way take its path with no base.
    if (_ourFile == ComparedItemInfo.Empty || _theirFile == ComparedItemInfo.Empty || _mergeFile == ComparedItemInfo.Empty) {
      ShowErrorWithHelp(Strings.ErrorInsufficientMergeFiles);
      return false;
    }

    if (_baseFile != ComparedItemInfo.Empty && !System.IO.File.Exists(_baseFile.FileName))
      _baseFile = ComparedItemInfo.Empty;

    return true;
  }

  protected override int OnFinishWait(string path) {
    ComparedItemInfo temporaryMergeFile = ComparedItemInfo.Empty;
    // Restores the caller's merge path so the result is copied to it; the temporary copy is deleted
    // below.
    if (_originalMergeFile != ComparedItemInfo.Empty) {
      temporaryMergeFile = _mergeFile;
      _mergeFile = _originalMergeFile;
    }

    bool conflictsResolved = false;
    // An empty path means no result came back: nothing is copied, input files are kept and the
    // exit code is 10.
    if (!string.IsNullOrEmpty(path)) {
      conflictsResolved = true;
      CopyMergedFileToOriginal(path);

      // Passive mode deletes the input files, but only after a result was copied.
      if (_passiveMode) {
        DeleteFile(_ourFile);
        DeleteFile(_theirFile);
        DeleteFile(_baseFile);
      }
    }

    // The temporary merge copy is deleted whether or not a result came back.
    DeleteFile(temporaryMergeFile);

    return conflictsResolved ? ExitSuccess : ExitFailure;
  }

  protected override void Terminate() {
    // Files are deleted one by one with failures ignored; the non-recursive directory delete then
    // fails silently if anything is left.
    if (!string.IsNullOrEmpty(_temporaryCompareDirectory)) {
      foreach (Devart.Common.FileData fileData in Devart.Common.FastDirectoryEnumerator.EnumerateFiles(_temporaryCompareDirectory)) {
        try {
          System.IO.File.Delete(System.IO.Path.Combine(_temporaryCompareDirectory, fileData.Name));
        } catch {
        }
      }

      try {
        System.IO.Directory.Delete(_temporaryCompareDirectory);
      } catch {
      }

      _temporaryCompareDirectory = null;
    }
    base.Terminate();
  }

  bool Create3Way(ComparedItemInfo theirFile, ComparedItemInfo ourFile, ComparedItemInfo baseFile, ComparedItemInfo mergeFile) {
    if (baseFile != ComparedItemInfo.Empty) {
      Merger threeWayMerger = new Merger();
      // Our file is passed as the left side and their file as the right, matching GetLeftBlocks to
      // ourFile and GetRightBlocks to theirFile below.
      if (threeWayMerger.Merge(ourFile.FileName, theirFile.FileName, baseFile.FileName, Prompt ? HandlerSearcher : null, ProcessHelper.Output)) {
        ConflictInfo ci = threeWayMerger.BuildResult(mergeFile.FileName, Prompt);
        baseFile.ConflictBlocks.AddRange(ci.GetBaseBlocks());
        ourFile.ConflictBlocks.AddRange(ci.GetLeftBlocks());
        theirFile.ConflictBlocks.AddRange(ci.GetRightBlocks());
        mergeFile.ConflictBlocks.AddRange(ci.GetOutputBlocks());
        return true;
      }
    } else {
      // With no base file, the temporary merge copy starts from the caller's merge file if it is
      // non-empty, otherwise as an empty file, and no conflict blocks are recorded.
      System.IO.FileInfo fi = new System.IO.FileInfo(_originalMergeFile.FileName);
      if (fi.Exists && fi.Length > 0) {
        System.IO.File.Copy(_originalMergeFile.FileName, mergeFile.FileName);
        return true;
      }
      System.IO.File.Create(mergeFile.FileName).Close();
      return true;
    }

    // Reached only when the three-way merge fails.
    return false;
  }

  void DeleteFile(ComparedItemInfo item) {
    if (System.IO.File.Exists(item.FileName))
      System.IO.File.Delete(item.FileName);
  }

  void CopyMergedFileToOriginal(string fileName) {
    //merged file is at temporary storage so we need to copy it to original location
    if (!string.Equals(_mergeFile.FileName, fileName, StringComparison.CurrentCultureIgnoreCase)) {
      if (System.IO.File.Exists(_mergeFile.FileName))
        System.IO.File.Delete(_mergeFile.FileName);
      System.IO.File.Copy(fileName, _mergeFile.FileName);
    }
  }
}
