/*
 * Helpers shared by the executors: one console error output for every message, a file-support
 * query to the running comparison application, and the messages printed when that application
 * times out or has gone.
 */
using CodeCompareCmd.Output;
using Devart.CodeCompare;
using Devart.CodeCompare.Ipc;
using Devart.Common.Ipc;

namespace CodeCompareCmd {
  internal static class ProcessHelper {
    const int CheckFileSupportTimeout = 5000;

    public static readonly IOutput Output = new ConsoleOutput();

    /// <summary>Asks the application which of the four items it opens, as IpcResult flags.</summary>
    public static IpcResult CheckFileSupport(HandlerInfo handler) {
      // Waits at most five seconds; a timeout or a vanished process comes back as
      // IPCServiceTimeout or IPCServiceMissing in place of support flags.
      return IPCService.Instance.Send(handler, new IpcCommand(IpcCommandType.CheckFileSupport, null, false), CheckFileSupportTimeout, false);
    }

    public static void ShowTimeoutError(ListenerType listenerType, bool blockedCaller) {
      Output.WriteErrorLine(Strings.ErrorIpcTimeout, listenerType);
      // A caller waiting on this process is also told the merge was not done.
      if (blockedCaller)
        Output.WriteErrorLine(Strings.ErrorCallerNotMerged);
    }

    public static void ShowIpcError() {
      Output.WriteErrorLine(Strings.ErrorIpcMissing);
    }
  }
}
