// Stand-in for the comparison application's shared definitions (namespace Devart.CodeCompare): its
// registry key and the searcher that finds a running instance of it.
using System;

namespace Devart.CodeCompare {
  public static class ProductPaths {
    public const string RegistryKey = @"Software\CompareApp";
  }

  public sealed class HandlerInfo {
    public HandlerInfo(int processId) {
      ProcessId = processId;
    }

    public int ProcessId { get; private set; }
  }

  public interface IHandlerSearcher {
    bool IsHandlerFound { get; }
    HandlerInfo FoundHandler { get; }
    bool IsHanlderReady(bool wait);
  }

  public sealed class ApplicationHandlerSearcher : IHandlerSearcher {
    public bool IsHandlerFound {
      get { throw new NotImplementedException(); }
    }

    public HandlerInfo FoundHandler {
      get { throw new NotImplementedException(); }
    }

    public bool IsHanlderReady(bool wait) {
      throw new NotImplementedException();
    }
  }
}
