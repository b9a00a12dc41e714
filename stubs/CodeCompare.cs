// Stand-in for the comparison application's shared definitions (namespace Devart.CodeCompare): its
// registry key and the searcher that finds a running instance of it. The stand-in application in
// CompareApp.cs registers its process id under the key; its pipe is named after that id.
using System;
using System.Diagnostics;
using System.IO.Pipes;
using Devart.Common;

namespace Devart.CodeCompare {
  public static class ProductPaths {
    public const string RegistryKey = @"Software\CompareApp";
  }

  public sealed class HandlerInfo {
    public HandlerInfo(int processId) {
      ProcessId = processId;
    }

    public int ProcessId { get; private set; }

    internal string PipeName {
      get { return "CompareApp." + ProcessId; }
    }

    internal bool IsRunning {
      get {
        try {
          return !Process.GetProcessById(ProcessId).HasExited;
        } catch (ArgumentException) {
          return false;
        }
      }
    }
  }

  public interface IHandlerSearcher {
    bool IsHandlerFound { get; }
    HandlerInfo FoundHandler { get; }
    bool IsHanlderReady(bool wait);
  }

  public sealed class ApplicationHandlerSearcher : IHandlerSearcher {
    internal const string ProcessIdValue = "ProcessId";
    const int ReadyWait = 5000;

    public bool IsHandlerFound {
      get { return FoundHandler != null; }
    }

    /// <summary>The registered application, when its process is still running.</summary>
    public HandlerInfo FoundHandler {
      get {
        object processId = RegistryHelper.LoadUserValue(ProductPaths.RegistryKey, ProcessIdValue);
        if (!(processId is int))
          return null;
        HandlerInfo handler = new HandlerInfo((int) processId);
        return handler.IsRunning ? handler : null;
      }
    }

    /// <summary>Ready when the application's pipe takes a connection, within a few seconds if asked to wait.</summary>
    public bool IsHanlderReady(bool wait) {
      HandlerInfo handler = FoundHandler;
      if (handler == null)
        return false;
      using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", handler.PipeName, PipeDirection.InOut)) {
        try {
          pipe.Connect(wait ? ReadyWait : 0);
          return true;
        } catch (TimeoutException) {
          return false;
        }
      }
    }
  }
}
