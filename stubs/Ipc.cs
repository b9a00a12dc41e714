// Stand-in for the IPC library (namespaces Devart.Common.Ipc and Devart.CodeCompare.Ipc): commands
// sent to the comparison application over a named pipe, and the pipe that awaits its answer.
// The stand-in application in CompareApp.cs serves the other end.
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Devart.CodeCompare;
using Devart.Shell.Compare;

namespace Devart.Common.Ipc {
  [Flags]
  public enum IpcResult {
    OK = 1,
    IPCServiceTimeout = 2,
    IPCServiceMissing = 4,
    OurFileSupported = 8,
    TheirFileSupported = 16,
    MergeFileSupported = 32,
    BaseFileSupported = 64
  }

  public enum ListenerType { NamedPipe }

  [Serializable]
  public sealed class PipeIdentifier {
    public PipeIdentifier(string pipeName) {
      PipeName = pipeName;
    }

    public string PipeName { get; private set; }
    public ListenerType ListenerType {
      get { return ListenerType.NamedPipe; }
    }
  }

  public sealed class IPCService {
    public static readonly IPCService Instance = new IPCService();

    /// <summary>
    /// Sends the command to the application's pipe and returns its answer; IPCServiceTimeout when
    /// it does not answer within the timeout, IPCServiceMissing when its process is gone.
    /// </summary>
    public IpcResult Send(HandlerInfo handler, object command, int timeout, bool activate) {
      if (!handler.IsRunning)
        return IpcResult.IPCServiceMissing;
      Task<IpcResult> exchange = Task.Factory.StartNew(delegate {
        using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", handler.PipeName, PipeDirection.InOut)) {
          pipe.Connect(timeout);
          new BinaryFormatter().Serialize(pipe, new object[] { command, activate });
          return (IpcResult) new BinaryReader(pipe).ReadInt32();
        }
      });
      try {
        return exchange.Wait(timeout) ? exchange.Result : IpcResult.IPCServiceTimeout;
      } catch (AggregateException e) {
        return e.InnerException is TimeoutException ? IpcResult.IPCServiceTimeout : IpcResult.IPCServiceMissing;
      }
    }
  }
}

namespace Devart.CodeCompare.Ipc {
  using Devart.Common.Ipc;

  public enum IpcCommandType { Merge, CheckFileSupport }

  [Serializable]
  public sealed class IpcCommand {
    public IpcCommand(IpcCommandType type, PipeIdentifier listener, bool raiseMessageLoop) {
      Type = type;
      Listener = listener;
      RaiseMessageLoop = raiseMessageLoop;
    }

    public IpcCommandType Type { get; private set; }
    public PipeIdentifier Listener { get; private set; }
    public bool RaiseMessageLoop { get; private set; }
    public string SourceControl { get; set; }
    public ComparedItemInfo[] Items = new ComparedItemInfo[4];
    public ComparisonLayout Layout { get; set; }
  }
}
