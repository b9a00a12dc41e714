// Stand-in for the comparison library's block model (namespace Devart.Shell.Compare): the blocks,
// scopes and results of a line comparison, the conversion of the engine's results into block
// lists, conflict marking, and the description of a compared item that is sent over IPC.
using System;
using System.Collections.Generic;
using Devart.Shell.TextCompare;

namespace Devart.Shell.Compare {
  public enum ComparisonState { Unchanged, Changed, Inserted, Deleted, Conflict }

  public enum ComparedItemType { OriginalVersion, VCS, EditedVersion, Base }

  public enum ComparisonLayout { Horizontal, Vertical }

  /// <summary>One change, shared by the block on each side of it.</summary>
  public sealed class ComparisonResult {
    public ComparisonResult(ComparisonState state) {
      State = state;
    }

    public ComparisonState State { get; private set; }
    public bool IsConflicted { get; set; }
  }

  /// <summary>Lines from StartLine up to EndLine, which is exclusive.</summary>
  public struct BlockScope {
    public BlockScope(int startLine, int endLine) {
      StartLine = startLine;
      EndLine = endLine;
    }

    public int StartLine { get; private set; }
    public int EndLine { get; private set; }
    public bool IsEmpty {
      get { return StartLine == EndLine; }
    }
  }

  public interface IComparedBlock {
    BlockScope Scope { get; }
    ComparisonResult Result { get; }
  }

  public sealed class ComparedBlock : IComparedBlock {
    public ComparedBlock(BlockScope scope, ComparisonResult result) {
      Scope = scope;
      Result = result;
    }

    public BlockScope Scope { get; private set; }
    public ComparisonResult Result { get; private set; }
  }

  public sealed class ComparedBlocks : List<IComparedBlock> {
    public IComparedBlock GetBlockByResult(ComparisonResult result) {
      return Find(delegate(IComparedBlock block) {
        return block.Result == result;
      });
    }
  }

  public static class CompareEngineUtils {
    /// <summary>
    /// Each block becomes a merge block in the source's lines and an original block in the
    /// target's lines, sharing one result.
    /// </summary>
    public static void ConvertResults(ITextCompareResults results, bool includeUnchanged, out ComparedBlocks mergeBlocks, out ComparedBlocks originalBlocks) {
      mergeBlocks = new ComparedBlocks();
      originalBlocks = new ComparedBlocks();
      for (int i = 0; i < results.Count; i++) {
        ITextBlock block = results[i];
        if (block.State == ComparisonState.Unchanged && !includeUnchanged)
          continue;
        ComparisonResult result = new ComparisonResult(block.State);
        mergeBlocks.Add(new ComparedBlock(new BlockScope(block.SourceStartLine, block.SourceEndLine), result));
        originalBlocks.Add(new ComparedBlock(new BlockScope(block.TargetStartLine, block.TargetEndLine), result));
      }
    }

    /// <summary>Marks every block of one list that overlaps or touches a block of the other.</summary>
    public static void MarkConflicts(ComparedBlocks first, ComparedBlocks second) {
      foreach (IComparedBlock a in first) {
        foreach (IComparedBlock b in second) {
          if (a.Scope.StartLine <= b.Scope.EndLine && b.Scope.StartLine <= a.Scope.EndLine) {
            a.Result.IsConflicted = true;
            b.Result.IsConflicted = true;
          }
        }
      }
    }
  }

  [Serializable]
  public sealed class ConflictBlock {
    public readonly Guid Guid;
    public readonly int StartLine;
    public readonly int LineCount;
    public readonly int Hash;

    public ConflictBlock(Guid guid, int startLine, int lineCount, int hash) {
      Guid = guid;
      StartLine = startLine;
      LineCount = lineCount;
      Hash = hash;
    }
  }

  [Serializable]
  public struct ComparedItemInfo {
    public static readonly ComparedItemInfo Empty = new ComparedItemInfo();

    public string FileName;
    public string Title;
    public ComparedItemType Type;
    public string LangExt;
    public List<ConflictBlock> ConflictBlocks;

    public static bool operator ==(ComparedItemInfo a, ComparedItemInfo b) {
      return a.FileName == b.FileName && a.Title == b.Title && a.Type == b.Type && a.LangExt == b.LangExt;
    }

    public static bool operator !=(ComparedItemInfo a, ComparedItemInfo b) {
      return !(a == b);
    }

    public override bool Equals(object obj) {
      return obj is ComparedItemInfo && this == (ComparedItemInfo) obj;
    }

    public override int GetHashCode() {
      return (FileName ?? String.Empty).GetHashCode();
    }
  }
}
