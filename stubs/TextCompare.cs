// Stand-in for the text comparison engine (namespace Devart.Shell.TextCompare). The line diff is
// handed on to the DiffPlex package; this file turns its changed regions into the blocks that the
// engine reports with ConcatinateResults off: one block per line, at most one base line a block.
using System;
using System.Collections.Generic;
using DiffPlex;
using DiffPlex.Model;
using Devart.Shell.Compare;

namespace Devart.Shell.TextCompare {
  public enum SymbolComparisonType { TextBased }

  public interface ITextBlock {
    ComparisonState State { get; }
    int SourceStartLine { get; }
    int SourceEndLine { get; set; }
    int TargetStartLine { get; }
    int TargetEndLine { get; set; }
  }

  public interface ITextCompareResults {
    int Count { get; }
    ITextBlock this[int index] { get; }
    void RemoveAt(int index);
  }

  sealed class TextBlock : ITextBlock {
    public TextBlock(ComparisonState state, int sourceStartLine, int sourceEndLine, int targetStartLine, int targetEndLine) {
      State = state;
      SourceStartLine = sourceStartLine;
      SourceEndLine = sourceEndLine;
      TargetStartLine = targetStartLine;
      TargetEndLine = targetEndLine;
    }

    public ComparisonState State { get; private set; }
    public int SourceStartLine { get; private set; }
    public int SourceEndLine { get; set; }
    public int TargetStartLine { get; private set; }
    public int TargetEndLine { get; set; }
  }

  sealed class TextCompareResults : List<ITextBlock>, ITextCompareResults {
  }

  public sealed class FastTextCompareEngine {
    public SymbolComparisonType SymbolComparison { get; set; }
    public bool ConcatinateResults { get; set; }
    public bool FindSimilarLines { get; set; }
    public bool UseQuickSimilarFinding { get; set; }

    /// <summary>
    /// Lines of a changed region are paired in order; the source's further lines make one
    /// inserted block after them, the target's further lines one deleted block each.
    /// </summary>
    public ITextCompareResults CompareTexts(string sourceText, string targetText) {
      // DiffPlex takes an empty text for no lines at all, where it is one empty line here, so it
      // is given the texts' names and the chunker hands it their lines.
      string[] sourceLines = StringSplitHelper.GetLines(sourceText);
      string[] targetLines = StringSplitHelper.GetLines(targetText);
      DiffResult diff = Differ.Instance.CreateCustomDiffs("source", "target", false, delegate(string name) {
        return name == "source" ? sourceLines : targetLines;
      });
      List<DiffBlock> changes = new List<DiffBlock>(diff.DiffBlocks);
      changes.Add(new DiffBlock(diff.PiecesOld.Count, 0, diff.PiecesNew.Count, 0));

      TextCompareResults results = new TextCompareResults();
      int source = 0, target = 0;
      foreach (DiffBlock change in changes) {
        for (; source < change.DeleteStartA; source++, target++)
          results.Add(new TextBlock(ComparisonState.Unchanged, source, source + 1, target, target + 1));
        int paired = Math.Min(change.DeleteCountA, change.InsertCountB);
        for (int i = 0; i < paired; i++, source++, target++)
          results.Add(new TextBlock(ComparisonState.Changed, source, source + 1, target, target + 1));
        for (; target < change.InsertStartB + change.InsertCountB; target++)
          results.Add(new TextBlock(ComparisonState.Deleted, source, source, target, target + 1));
        int sourceEnd = change.DeleteStartA + change.DeleteCountA;
        if (source < sourceEnd) {
          results.Add(new TextBlock(ComparisonState.Inserted, source, sourceEnd, target, target));
          source = sourceEnd;
        }
      }
      return results;
    }
  }
}
