/*
 * Merges a left and a right file against a common base file and writes the merged text, with
 * conflicts, to an output file. Merge reads the three files and picks one encoding and newline. It
 * then compares left with base and right with base on two actions that may run at the same time;
 * they store block lists in this instance and report failures to a shared static error list.
 * BuildResult then turns the block lists into one slot per base line for each side. It walks the
 * slots backward to spread conflict marks, moves changed blocks onto their start line, and walks
 * forward to emit lines and conflicts through ConflictInfo. BuildResult depends on the block lists
 * and line arrays that a successful Merge sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Devart.CodeCompare;
using Devart.Common;
using Devart.Shell;
using Devart.Shell.Compare;
using Devart.Shell.TextCompare;

namespace CodeCompareCmd
{
  internal sealed class Merger
  {
    /// <summary>
    /// Error messages from both compare actions. It is static, so every Merger shares it; Merge
    /// resets it and writes happen under SyncObj.
    /// </summary>
    private static List<string> FErrors;
    /// <summary>
    /// Base file lines. Slot arrays have one more entry than this, and ProcessSlots visits indexes
    /// 0 through its length.
    /// </summary>
    private string[] LinesResult;
    /// <summary>
    /// Left file lines, indexed by the left merge blocks; LinesTgt plays the same role for the
    /// right file.
    /// </summary>
    private string[] LinesSrc;
    private string[] LinesTgt;
    /// <summary>
    /// Left-vs-base blocks in left file numbering; OriginalBlocksSrc holds the same results in base
    /// numbering, and BuildSlots pairs the two by result.
    /// </summary>
    private ComparedBlocks MergeBlocksSrc;
    private ComparedBlocks MergeBlocksTgt;
    private ComparedBlocks OriginalBlocksSrc;
    private ComparedBlocks OriginalBlocksTgt;
    /// <summary>
    /// Chosen in Merge and used only when BuildResult writes the output file.
    /// </summary>
    private Encoding Encoding;
    private string NewLineStr;

    public Merger()
    {
    }

    /// <summary>
    /// Both compare actions can add to FErrors at the same moment.
    /// </summary>
    private static object SyncObj = new object();

    #region CodeCompareTask
    public bool Merge(string leftFile, string rightFile, string baseFile, IHandlerSearcher handlerSearcher, CodeCompareCmd.Output.IOutput output)
    {
      // The job holds the three file texts and writes the compare results back into this
      // Merger's fields.
      Merger.CompareJob job = new Merger.CompareJob();
      job.owner = this;
      Action[] actions;
      bool completed;
      Encoding leftEncoding, rightEncoding, baseEncoding;
      string leftNewLine;
      // A missing file reads as empty text with Encoding.Default rather than failing.
      ReadFile(leftFile, out job.leftText, out leftEncoding, out leftNewLine);
      string rightNewLine;
      ReadFile(rightFile, out job.rightText, out rightEncoding, out rightNewLine);
      string baseNewLine;
      ReadFile(baseFile, out job.baseText, out baseEncoding, out baseNewLine);
      // Encodings are compared by code page and preamble length, so UTF-8 with and without a byte
      // order mark count as different.
      Encoding = ResolveValue<Encoding>(GetEncodingKey, baseEncoding, leftEncoding, rightEncoding);
      NewLineStr = ResolveValue(delegate (string newLine)
      {
        return newLine;
      } , baseNewLine, leftNewLine, rightNewLine);

      FErrors = new List<string>();
      // Both comparisons use the base text as their target, so the resulting block line numbers
      // share its numbering and LinesResult indexes.
      actions = new Action[] { job.CompareLeft, job.CompareRight };

      // Without a searcher the compares run with no wait window and count as finished. Otherwise
      // Run decides, and false makes Merge return false with no error output.
      if (handlerSearcher == null)
      {
        WaitExecutor.RunSilently(actions);
        completed = true;
      }
      else
      {
        completed = WaitExecutor.Run(Resources.CodeMergeWaitTitle, Resources.CodeMergeWaitDescription, GetOwnerWindowCenter(handlerSearcher), actions);
      }

      if (FErrors.Count == 0)
      {
        if (completed)
        {
          // Runs before any line arrays are built. BuildSlots later files Conflict-state results
          // as added blocks instead of changes.
          CompareEngineUtils.MarkConflicts(OriginalBlocksSrc, OriginalBlocksTgt);

          // The line arrays are filled only on success, and BuildResult indexes into all three.
          LinesSrc = SplitLines(job.leftText);
          LinesTgt = SplitLines(job.rightText);
          LinesResult = SplitLines(job.baseText);

          return true;
        }
      }
      else
      {
        output.WriteErrorLine(Resources.CodeMergeErrorMessageFormat, new object[1] { String.Join(Environment.NewLine, FErrors.ToArray()) });
      }

      return false;
    }
    #endregion

    #region MergePostProcessor
    /// <summary>
    /// Builds the merged text in two passes over per-line slots and writes it to fileName. It
    /// throws when a block list is null, which happens after a failed or aborted comparison.
    /// </summary>
    public ConflictInfo BuildResult(string fileName, bool markConflicts)
    {
      if (MergeBlocksSrc == null || MergeBlocksTgt == null || OriginalBlocksSrc == null || OriginalBlocksTgt == null)
      {
        throw new InvalidOperationException(Resources.MergePostProcessorBlocksNotConvertedMessage);
      }

      // This ConflictInfo is replaced before the second pass. Only the marked flags this pass
      // leaves on the slots carry over.
      ConflictInfo info = new ConflictInfo(false, true);

      Merger.MergeSlot[] leftSlots = BuildSlots(MergeBlocksSrc, OriginalBlocksSrc);
      Merger.MergeSlot[] rightSlots = BuildSlots(MergeBlocksTgt, OriginalBlocksTgt);

      // Walks from the extra last slot down to 0, so a conflict at line i marks slot i-1. The
      // forward pass marks i+1, spreading marks to both neighbours.
      ProcessSlots(info, leftSlots, rightSlots, LinesResult.Length, -1);

      info = new ConflictInfo(markConflicts, false);

      // Moves added and changed blocks from slot i+1 to slot i, so in the forward pass they sit at
      // their start line beside that line's gap.
      ShiftSlots(leftSlots);
      ShiftSlots(rightSlots);

      ProcessSlots(info, leftSlots, rightSlots, 0, 1);

      info.WriteOutputFile(fileName, Encoding, NewLineStr);

      return info;
    }

    /// <summary>
    /// If left agrees with either other file, right is returned: the same value, or the one only
    /// right changed. Example: keys base=A, left=B, right=B gives right; base=A, left=B, right=A
    /// gives left; base=B, left=A, right=C gives base.
    /// </summary>
    private static TProperty ResolveValue<TProperty>(Func<TProperty,string> keySelector, TProperty baseValue, TProperty leftValue, TProperty rightValue)
    {
      string baseKey = keySelector(baseValue);
      string leftKey = keySelector(leftValue);
      string rightKey = keySelector(rightValue);

      if (leftKey == rightKey || leftKey == baseKey)
      {
        return rightValue;
      }
      if (rightKey == baseKey)
      {
        return leftValue;
      }
      return baseValue;
    }

    private static void ReadFile(string path, out string text, out Encoding encoding, out string newLine)
    {
      encoding = null;
      text = String.Empty;

      if (File.Exists(path))
      {
        text = EncodingHelper.ReadText(path, out encoding);
      }

      if (encoding == null)
      {
        encoding = Encoding.Default;
      }

      newLine = EncodingHelper.GetNewLine(text, true);
    }
    /// <summary>
    /// Compares one side (source) with the base (target) and converts the result into block lists.
    /// On failure both lists are null and the message is recorded.
    /// </summary>
    private static void CompareTexts(string sourceText, string targetText, out ComparedBlocks mergeBlocks, out ComparedBlocks originalBlocks)
    {
      FastTextCompareEngine engine = new FastTextCompareEngine();
      engine.SymbolComparison = SymbolComparisonType.TextBased;
      engine.ConcatinateResults = false;
      engine.FindSimilarLines = true;
      engine.UseQuickSimilarFinding = true;

      try
      {
        ITextCompareResults results = engine.CompareTexts(sourceText, targetText);

        // Joining happens before conversion, so each unchanged span becomes a single block.
        JoinUnchangedBlocks(results);

        CompareEngineUtils.ConvertResults(results, false, out mergeBlocks, out originalBlocks);
      }
      catch (Exception ex)
      {
        mergeBlocks = null;
        originalBlocks = null;

        // An abort leaves both lists null but records no error, so Merge reports nothing.
        if (ex is System.Threading.ThreadAbortException)
        {
          return;
        }

        string message;
        if (ex is OutOfMemoryException)
        {
          message = Resources.CodeMergeExceptionOufOfMemoryMessageFormat;
        }
        else
        {
          message = String.Format(CultureInfo.InvariantCulture,
            Resources.CodeMergeExceptionMessageFormat,
            ex.Message,
            ex.StackTrace);
        }

        // Contains drops a message already recorded, such as the same out-of-memory text from both
        // sides.
        lock (SyncObj)
        {
          if (!FErrors.Contains(message))
          {
            FErrors.Add(message);
          }
        }
      }
    }

    /// <summary>
    /// Merges neighbouring unchanged blocks whose target ranges touch, keeping the later source
    /// end. Example: target 0–3, 3–5 and 5–9 collapse into 0–9. The index does not advance after a
    /// removal, so the grown block is checked against the next one.
    /// </summary>
    private static void JoinUnchangedBlocks(ITextCompareResults results)
    {
      ITextBlock previous = null;
      for (int index = 0; index < results.Count;)
      {
        ITextBlock current = results[index];
        if (previous != null
          && current.State == ComparisonState.Unchanged
          && previous.State == ComparisonState.Unchanged
          && previous.TargetEndLine == current.TargetStartLine)
        {
          previous.SourceEndLine = current.SourceEndLine;
          previous.TargetEndLine = current.TargetEndLine;
          results.RemoveAt(index);
        }
        else
        {
          previous = current;
          index++;
        }
      }
    }
    /// <summary>
    /// Example: code page 65001 with a 3-byte preamble gives "0x65001→3"; a null preamble counts as
    /// length 0.
    /// </summary>
    private static string GetEncodingKey(Encoding encoding)
    {
      byte[] preamble = encoding.GetPreamble();
      return String.Format(CultureInfo.InvariantCulture, "0x{0}→{1}",
        encoding.CodePage, preamble == null ? 0 : preamble.Length);
    }

    #region MergePostProcessor
    /// <summary>
    /// Visits slots from line in steps of step, within 0 through LinesResult.Length. One-sided
    /// changes are taken, equal changes on both sides are taken once, and anything else becomes a
    /// conflict. Each iteration's conflict flag marks the next slot visited.
    /// </summary>
    private void ProcessSlots(ConflictInfo info, Merger.MergeSlot[] leftSlots, Merger.MergeSlot[] rightSlots, int line, int step)
    {
      bool conflict = false;
      for (; line >= 0 && line <= LinesResult.Length; line += step)
      {
        Merger.MergeSlot rightSlot;
        Merger.MergeSlot leftSlot = leftSlots[line];
        rightSlot = rightSlots[line];
        // Marks only accumulate; nothing here clears them.
        leftSlot.SetMarked(leftSlot.IsMarked() | conflict);
        rightSlot.SetMarked(rightSlot.IsMarked() | conflict);

        IComparedBlock rightChange, leftChange;
        bool keepLine;
        IComparedBlock leftGap = leftSlot.GetGap();
        IComparedBlock rightGap = rightSlot.GetGap();
        leftChange = leftSlot.GetChanged();
        rightChange = rightSlot.GetChanged();
        keepLine = true;
        conflict = false;

        int lineCount = info.GetOutputLineCount();

        // Left does nothing here. Right's blocks are taken unless right is marked or holds a
        // conflicted result.
        if (leftSlot.IsPlain())
        {
          if (!rightSlot.IsPlain())
          {
            conflict = rightSlot.IsMarked() || rightSlot.HasConflict();
            if (!conflict)
            {
              info.CommitConflict();
              info.AddOutputBlock(LinesTgt, rightGap);

              // A changed block replaces the base line; with only a gap, the base line still
              // follows the inserted lines.
              keepLine = rightChange == null;

              info.AddOutputBlock(LinesTgt, rightChange);
            }
          }
        }
        else if (rightSlot.IsPlain())
        {
          conflict = leftSlot.IsMarked() || leftSlot.HasConflict();
          if (!conflict)
          {
            info.CommitConflict();
            info.AddOutputBlock(LinesSrc, leftGap);

            keepLine = leftChange == null;

            info.AddOutputBlock(LinesSrc, leftChange);
          }
        }
        else
        {
          IComparedBlock head, tail;

          // Both sides insert before this line. Lines shared at the start and end of both gaps are
          // split off, so only the differing middles can conflict. Example: left a,b,c and right
          // a,c give head a, tail c, and middles b and nothing.
          SplitCommonLines(ref leftGap, ref rightGap, out head, out tail);

          if (head != null)
          {
            info.CommitConflict();
            info.AddOutputBlock(LinesSrc, head);
          }
          if (tail != null)
          {
            info.AddLeftBlock(LinesSrc, leftGap, leftSlot.GetAdded());
            info.AddRightBlock(LinesTgt, rightGap, rightSlot.GetAdded());
            // The middles form a conflict with no base lines. It is committed before the tail, so
            // the shared trailing lines land after it.
            info.AddUnchangedLines(LinesResult, line, 0);

            info.CommitConflict();

            // The gaps become empty, so the test below judges only the changed blocks.
            leftGap = GetEndBlock(leftSlot.GetGap());
            rightGap = GetEndBlock(rightSlot.GetGap());

            info.AddOutputBlock(LinesSrc, tail);
          }

          // With no gaps left and the same changed text on both sides, or no change on either
          // side, the result is taken once.
          if (IsEmptyBlock(leftGap) && IsEmptyBlock(rightGap) && BlocksEqual(leftChange, rightChange))
          {
            info.CommitConflict();
            if (rightChange != null)
            {
              keepLine = false;

              // An empty changed block means both sides replaced the line with nothing, so no
              // changed lines are emitted.
              if (rightChange.Scope.IsEmpty)
              {
                info.AddContextLine(LinesResult, line);
              }
              else
              {
                info.AddOutputBlock(LinesTgt, rightChange);
              }
            }
          }
          else
          {
            conflict = true;
          }
        }

        if (conflict)
        {
          // A conflict made only of inserted lines keeps the base line after it. Otherwise the
          // base line becomes the conflict's one unchanged line, and a missing change falls back
          // to the slot's added block.
          keepLine = leftChange == null && rightChange == null;
          if (!keepLine)
          {
            leftChange = leftChange ?? leftSlot.GetAdded();
            rightChange = rightChange ?? rightSlot.GetAdded();

            info.AddUnchangedLines(LinesResult, line, 1);
          }
          else
          {
            info.AddUnchangedLines(LinesResult, line, 0);
          }

          info.AddLeftBlock(LinesSrc, leftGap, leftSlot.GetAdded());
          info.AddLeftBlock(LinesSrc, leftChange, null);
          info.AddRightBlock(LinesTgt, rightGap, rightSlot.GetAdded());
          info.AddRightBlock(LinesTgt, rightChange, null);

          // A conflict of insertions only does not mark the next slot.
          if (keepLine)
          {
            conflict = false;
          }
        }

        if (!conflict)
        {
          info.CommitConflict();
          // The extra last slot has no base line to emit.
          if (keepLine && line < LinesResult.Length)
          {
            info.AddOutputLine(LinesResult[line]);
          }
        }

        // Writing any output line in this iteration drops the pending context lines.
        if (lineCount != info.GetOutputLineCount())
        {
          info.ClearContextLines();
        }
      }
      info.CommitConflict();
    }
    #endregion

    /// <summary>
    /// A last line starting with a null character is replaced by an empty string; a null result is
    /// returned as is.
    /// </summary>
    private string[] SplitLines(string text)
    {
      string[] lines = StringSplitHelper.GetLines(text);
      if (lines != null)
      {
        string lastLine = lines[lines.Length - 1];
        if (lastLine.Length > 0 && lastLine[0] == '\0')
        {
          lines[lines.Length - 1] = String.Empty;
        }
      }
      return lines;
    }
    /// <summary>
    /// Gives the point passed to the wait window: the centre of the found process's main window,
    /// else of the frame bounds saved for the user, else Point.Empty. Example: left 100, width 800
    /// gives x = (100 + 900) / 2 = 500.
    /// </summary>
    private System.Drawing.Point GetOwnerWindowCenter(IHandlerSearcher searcher)
    {
      NativeMethods.WINDOWPLACEMENT placement;
      placement = default(NativeMethods.WINDOWPLACEMENT);
      bool found = false;

      Process process;
      object topValue, leftValue, widthValue, heightValue;
      if (searcher.IsHanlderReady(false))
      {
        process = Process.GetProcessById(searcher.FoundHandler.ProcessId);
        if (process != null)
        {
          IntPtr windowHandle = process.MainWindowHandle;
          if (UnsafeNativeMethods.GetWindowPlacement(windowHandle, ref placement))
          {
            found = true;
          }
        }
      }

      if (!found)
      {
        string keyName = ProductPaths.RegistryKey + "\\Form\\Frame";
        topValue = RegistryHelper.LoadUserValue(keyName, "top");
        leftValue = RegistryHelper.LoadUserValue(keyName, "left");
        widthValue = RegistryHelper.LoadUserValue(keyName, "width");
        heightValue = RegistryHelper.LoadUserValue(keyName, "height");

        // The saved bounds are used only when all four values are stored as ints.
        if ((topValue is int) && (widthValue is int) && (leftValue is int) && (heightValue is int))
        {
          placement.rcNormalPosition_left = (int) leftValue;
          placement.rcNormalPosition_right = placement.rcNormalPosition_left + (int) widthValue;
          placement.rcNormalPosition_top = (int) topValue;
          placement.rcNormalPosition_bottom = placement.rcNormalPosition_top + (int) heightValue;
          found = true;
        }
      }

      if (found)
      {
        int centerX = (placement.rcNormalPosition_left + placement.rcNormalPosition_right) / 2;
        int centerY = (placement.rcNormalPosition_bottom + placement.rcNormalPosition_top) / 2;
        return new Point(centerX, centerY);
      }

      return Point.Empty;
    }
    /// <summary>
    /// Two nulls are equal, but null and a block are not. Otherwise the line counts and the texts
    /// of the left and right lines must match, so two empty blocks are equal.
    /// </summary>
    private bool BlocksEqual(IComparedBlock left, IComparedBlock right)
    {
      if (left == null)
      {
        return right == null;
      }
      if (right == null)
      {
        return false;
      }

      int index;

      int leftStart = left.Scope.StartLine;
      int rightStart = right.Scope.StartLine;

      int leftLength = left.Scope.EndLine - leftStart;
      int rightLength = right.Scope.EndLine - rightStart;

      if (leftLength != rightLength)
      {
        return false;
      }

      for (index = 0; index < leftLength; index++)
      {
        if (LinesSrc[leftStart + index] != LinesTgt[rightStart + index])
        {
          return false;
        }
      }

      return true;
    }
    /// <summary>
    /// Counts matching lines from the front, then from the back within the rest, so head and tail
    /// never overlap. Both use left numbering, and left and right are narrowed by ref only when one
    /// exists. Example: left x,y,z and right x,w,z give one head line and one tail line, leaving
    /// middles y and w.
    /// </summary>
    private void SplitCommonLines(ref IComparedBlock left, ref IComparedBlock right, out IComparedBlock head, out IComparedBlock tail)
    {
      head = null;
      tail = null;

      if (left == null || right == null)
      {
        return;
      }

      int leftStart = left.Scope.StartLine;
      int headCount, tailCount;
      int rightStart = right.Scope.StartLine;
      int headIndex, tailIndex;

      int leftLength = left.Scope.EndLine - leftStart;
      int remaining;
      int rightLength = right.Scope.EndLine - rightStart;

      remaining = Math.Min(leftLength, rightLength);
      headCount = 0;

      for (headIndex = 0; headIndex < remaining; headIndex++)
      {
        if (LinesSrc[leftStart + headIndex] != LinesTgt[rightStart + headIndex])
        {
          break;
        }

        headCount++;
      }

      remaining -= headCount;
      tailCount = 0;

      for (tailIndex = 0; tailIndex < remaining; tailIndex++)
      {
        if (LinesSrc[leftStart + leftLength - tailIndex - 1] != LinesTgt[rightStart + rightLength - tailIndex - 1])
        {
          break;
        }

        tailCount++;
      }

      if (headCount > 0)
      {
        head = new ComparedBlock(new BlockScope(leftStart, leftStart + headCount), left.Result);
      }
      if (tailCount > 0)
      {
        int leftEnd = leftStart + leftLength;
        tail = new ComparedBlock(new BlockScope(leftEnd - tailCount, leftEnd), left.Result);
      }
      if (head != null || tail != null)
      {
        left = new ComparedBlock(new BlockScope(leftStart + headCount, leftStart + leftLength - tailCount), left.Result);
        right = new ComparedBlock(new BlockScope(rightStart + headCount, rightStart + rightLength - tailCount), right.Result);
      }
    }
    private bool IsEmptyBlock(IComparedBlock block)
    {
      return block == null || block.Scope.IsEmpty;
    }
    /// <summary>
    /// A zero-length block at the end line, with the same result, so IsEmptyBlock treats it as
    /// empty.
    /// </summary>
    private IComparedBlock GetEndBlock(IComparedBlock block)
    {
      if (block == null)
      {
        return null;
      }

      int endLine = block.Scope.EndLine;
      return new ComparedBlock(new BlockScope(endLine, endLine), block.Result);
    }
    private Merger.MergeSlot[] BuildSlots(ComparedBlocks mergeBlocks, ComparedBlocks originalBlocks)
    {
      Merger.MergeSlot[] slots = new Merger.MergeSlot[LinesResult.Length + 1];
      for (int index = 0; index < slots.Length; index++)
      {
        slots[index] = new Merger.MergeSlot();
      }

      foreach (IComparedBlock original in originalBlocks)
      {
        IComparedBlock block = mergeBlocks.GetBlockByResult(original.Result);
        if (block != null)
        {
          int slotIndex = original.Scope.StartLine + 1;
          if (original.Result.State == ComparisonState.Conflict)
          {
            slots[slotIndex].SetAdded(block);
          }
          else if (original.Scope.IsEmpty)
          {
            slots[slotIndex - 1].SetGap(block);
          }
          else
          {
            slots[slotIndex].SetChanged(block);
          }
        }
      }

      return slots;
    }
    /// <summary>
    /// Gaps and marks stay in place, and the last slot ends with no added or changed block.
    /// </summary>
    private void ShiftSlots(Merger.MergeSlot[] slots)
    {
      Merger.MergeSlot previous = slots[0];
      for (int index = 1; index < slots.Length; index++)
      {
        Merger.MergeSlot current = slots[index];

        previous.SetAdded(current.GetAdded());
        previous.SetChanged(current.GetChanged());

        previous = current;
      }

      previous.SetAdded(null);
      previous.SetChanged(null);
    }
    #endregion

    /// <summary>
    /// Carries the three texts to the two compare actions, which write their results into owner.
    /// </summary>
    private sealed class CompareJob
    {
      public string leftText;
      public string baseText;
      public Merger owner;
      public string rightText;
      public CompareJob()
      {
      }
      /// <summary>
      /// Runs in parallel with CompareRight. Each job writes only its own pair of fields.
      /// </summary>
      internal void CompareLeft()
      {
        Merger.CompareTexts(this.leftText, this.baseText, out this.owner.MergeBlocksSrc, out this.owner.OriginalBlocksSrc);
      }
      internal void CompareRight()
      {
        Merger.CompareTexts(this.rightText, this.baseText, out this.owner.MergeBlocksTgt, out this.owner.OriginalBlocksTgt);
      }
    }

    /// <summary>
    /// One side's blocks at one base line. gap is inserted before the line, changed starts at it,
    /// added holds a conflict-state block, and marked records a conflict from a neighbouring slot.
    /// </summary>
    private sealed class MergeSlot
    {
      private IComparedBlock added;
      private IComparedBlock changed;
      private IComparedBlock gap;
      private bool marked;
      public MergeSlot()
      {
      }

      #region accessors
      public IComparedBlock GetAdded()
      {
        return added;
      }

      public void SetAdded(IComparedBlock value)
      {
        added = value;
      }

      public IComparedBlock GetChanged()
      {
        return changed;
      }

      public void SetChanged(IComparedBlock value)
      {
        changed = value;
      }

      public IComparedBlock GetGap()
      {
        return gap;
      }

      public void SetGap(IComparedBlock value)
      {
        gap = value;
      }
      #endregion

      /// <summary>
      /// An added block alone still leaves a slot plain.
      /// </summary>
      public bool IsPlain()
      {
        return GetChanged() == null && GetGap() == null;
      }

      public bool HasConflict()
      {
        return
          (GetChanged() != null && GetChanged().Result.IsConflicted) ||
          (GetGap() != null && GetGap().Result.IsConflicted);
      }

      public bool IsMarked()
      {
        return marked;
      }

      public void SetMarked(bool value)
      {
        marked = value;
      }
    }
  }
}
