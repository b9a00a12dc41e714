/*
 * Accumulates the lines of a merge result and records where each conflict lies in the base, left,
 * right and output texts. A caller feeds lines through the Add methods: unchanged and context
 * lines go to the pending base and context blocks, and left and right lines go to their own
 * blocks. CommitConflict then flushes these pending blocks to the output text and appends one
 * ConflictBlock per side, all sharing one Guid. When built with noSave, no text is kept, and
 * HasNoOutput reports that.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Devart.Shell;
using Devart.Shell.Compare;
using Devart.Shell.TextCompare;

namespace CodeCompareCmd {
  internal sealed class ConflictInfo {
    /// <summary>
    /// When true, a committed conflict writes only the context and base lines, with no marker lines
    /// or left and right text.
    /// </summary>
    readonly bool _splitDifs;
    /// <summary>
    /// Null when output is not saved, and every text-adding method checks this through HasNoOutput.
    /// </summary>
    readonly List<string> _texts;
    readonly List<string> _baseBlock = new List<string>();
    readonly List<string> _leftBlock = new List<string>();
    readonly List<string> _rightBlock = new List<string>();
    readonly List<string> _contextBlock = new List<string>();
    readonly List<ConflictBlock> _leftConflictBlocks = new List<ConflictBlock>();
    readonly List<ConflictBlock> _rightConflictBlocks = new List<ConflictBlock>();
    readonly List<ConflictBlock> _baseConflictBlocks = new List<ConflictBlock>();
    readonly List<ConflictBlock> _outputConflictBlocks = new List<ConflictBlock>();
    /// <summary>
    /// -1 means no line has been recorded for the pending conflict yet; CommitConflict resets these
    /// to -1.
    /// </summary>
    int _baseStartLine = -1;
    int _leftStartLine = -1;
    int _rightStartLine = -1;

    public ConflictInfo(bool splitDifs, bool noSave) {
      _splitDifs = splitDifs;
      if (!noSave)
        _texts = new List<string>();
    }

    public List<ConflictBlock> GetLeftBlocks() {
      return _leftConflictBlocks;
    }

    public List<ConflictBlock> GetRightBlocks() {
      return _rightConflictBlocks;
    }

    public List<ConflictBlock> GetBaseBlocks() {
      return _baseConflictBlocks;
    }

    public List<ConflictBlock> GetOutputBlocks() {
      return _outputConflictBlocks;
    }

    /// <summary>
    /// Returns -1 instead of a count when no output is kept.
    /// </summary>
    public int GetOutputLineCount() {
      if (_texts == null)
        return -1;
      return _texts.Count;
    }

    public bool HasNoOutput() {
      return _texts == null;
    }

    /// <summary>
    /// If the base, left and right blocks are all empty, nothing is committed and any pending
    /// context lines stay for the next conflict.
    /// </summary>
    public void CommitConflict() {
      if (_baseBlock.Count > 0 || _leftBlock.Count > 0 || _rightBlock.Count > 0) {
        Guid guid = Guid.NewGuid();

        // Taken before the append, so it is the output index of the block's first line; e.g. with
        // 10 lines already stored, the block starts at 10.
        int resultBlockStart = _texts.Count;
        if (!HasNoOutput()) {
          List<string> resultBlock = new List<string>();

          if (_splitDifs) {
            resultBlock.AddRange(_contextBlock);
            resultBlock.AddRange(_baseBlock);
          } else {
            // Non-split layout: 2 left, 1 context, 2 base and 3 right lines give 4 markers plus 8
            // lines, an 11-line output block.
            resultBlock.Add(">>>>>>>>>>>>>>>>>>>>>>>>> left (under)");
            resultBlock.AddRange(_leftBlock);
            resultBlock.Add("------------------------- merged");
            resultBlock.AddRange(_contextBlock);
            resultBlock.AddRange(_baseBlock);
            resultBlock.Add("========================= right (over)");
            resultBlock.AddRange(_rightBlock);
            resultBlock.Add("<<<<<<<<<<<<<<<<<<<<<<<<< all");
          }

          _texts.AddRange(resultBlock);

          // The same Guid ties the four blocks of one conflict together across base, left, right
          // and output.
          _baseConflictBlocks.Add(CreateConflictBlock(guid, _baseStartLine, _baseBlock));
          _leftConflictBlocks.Add(CreateConflictBlock(guid, _leftStartLine, _leftBlock));
          _rightConflictBlocks.Add(CreateConflictBlock(guid, _rightStartLine, _rightBlock));
          _outputConflictBlocks.Add(CreateConflictBlock(guid, resultBlockStart, resultBlock));

          _baseBlock.Clear();
          _leftBlock.Clear();
          _rightBlock.Clear();

          _baseStartLine = -1;
          _leftStartLine = -1;
          _rightStartLine = -1;

          _contextBlock.Clear();
        }
      }
    }

    public void AddUnchangedLines(string[] file, int first, int count) {
      if (_baseStartLine < 0)
        _baseStartLine = first;

      if (!HasNoOutput()) {
        int limit = Math.Min(first + count, file.Length);
        for (int i = first; i < limit; i++)
          _baseBlock.Add(file[i]);
      }
    }

    /// <summary>
    /// A null leftBlock adds no text, but fromBlock still supplies the start line if none is set
    /// yet.
    /// </summary>
    public void AddLeftBlock(string[] file, IComparedBlock leftBlock, IComparedBlock fromBlock) {
      if (leftBlock != null)
        AddBlock(_leftBlock, file, leftBlock);
      else
        leftBlock = fromBlock;

      if (_leftStartLine < 0 && leftBlock != null)
        _leftStartLine = leftBlock.Scope.StartLine;
    }

    public void AddRightBlock(string[] file, IComparedBlock rightBlock, IComparedBlock fromBlock) {
      if (rightBlock != null)
        AddBlock(_rightBlock, file, rightBlock);
      else
        rightBlock = fromBlock;

      if (_rightStartLine < 0 && rightBlock != null)
        _rightStartLine = rightBlock.Scope.StartLine;
    }

    public void AddContextLine(string[] file, int line) {
      if (!HasNoOutput() && line < file.Length)
        _contextBlock.Add(file[line]);
    }

    public void ClearContextLines() {
      _contextBlock.Clear();
    }

    public void AddOutputBlock(string[] file, IComparedBlock block) {
      AddBlock(_texts, file, block);
    }

    public void AddOutputLine(string str) {
      if (!HasNoOutput()) {
        _texts.Add(str);
      }
    }

    public void WriteOutputFile(string file, Encoding encoding, string resultNewLine) {
      using (var fs = new System.IO.FileStream(file, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write)) {
        System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, encoding);
        // The separator goes before every line but the first, so the file gets no trailing newline
        // unless the last line starts with NUL: then the separator is written and that line is
        // skipped, so ["a","b","\0"] writes "a", newline, "b", newline.
        for (int i = 0; i < _texts.Count; i++) {
          string s = _texts[i];
          if (i > 0) {
            sw.Write(resultNewLine);
          }
          //see http://connect.microsoft.com/VisualStudio/feedback/details/637913/diffmerge-exe-adds-a-blank-line-to-the-merge-file-when-using-merge2
          //see http://connect.microsoft.com/VisualStudio/feedback/details/514327/command-line-compare-tool-for-tf
          if (i == _texts.Count - 1 && s.Length > 0 && s[0] == '\0')
            break;
          sw.Write(s);
        }
        sw.Close();
      }
    }

    void AddBlock(List<string> list, string[] file, IComparedBlock block) {
      if (!HasNoOutput() && block != null) {
        for (int i = block.Scope.StartLine; i < block.Scope.EndLine; i++)
          list.Add(file[i]);
      }
    }

    ConflictBlock CreateConflictBlock(Guid guid, int startLine, IList<string> text) {
      // The delegate returns true for every line, so the hash covers the whole block, and the
      // block length is stored alongside it.
      int hash = HashUtils.GetHashCode<string>(text, delegate(string s) {
        return true;
      });
      return new ConflictBlock(guid, startLine, text.Count, hash);
    }
  }
}
