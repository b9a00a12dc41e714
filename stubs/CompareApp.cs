// Stand-in for the comparison application, a host program that is not rebuilt here. It shows its
// main window, saves the window's frame and its process id under the current user's registry key,
// and serves its pipe: it opens all four items of a merge, accepts a Merge command and answers the
// command's listener with the merged item's path, as if its user saved the merge unchanged. Started
// with an argument, it answers with an empty path, as if its user closed without saving. It
// computes no merge.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Devart.CodeCompare.Ipc;
using Devart.Common.Ipc;

namespace Devart.CodeCompare {
  static class StandInApplication {
    [STAThread]
    static void Main(string[] args) {
      bool closeWithoutSaving = args.Length > 0;
      Form form = new Form();
      form.Text = "Comparison application (stand-in)";
      form.StartPosition = FormStartPosition.Manual;
      form.Bounds = new Rectangle(100, 80, 800, 600);
      form.Shown += delegate {
        using (RegistryKey frame = Registry.CurrentUser.CreateSubKey(ProductPaths.RegistryKey + @"\Form\Frame")) {
          frame.SetValue("top", form.Top);
          frame.SetValue("left", form.Left);
          frame.SetValue("width", form.Width);
          frame.SetValue("height", form.Height);
        }
        HandlerInfo self = new HandlerInfo(Process.GetCurrentProcess().Id);
        Thread server = new Thread(delegate() {
          Serve(self.PipeName, form, closeWithoutSaving);
        });
        server.IsBackground = true;
        server.Start();
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductPaths.RegistryKey))
          key.SetValue(ApplicationHandlerSearcher.ProcessIdValue, self.ProcessId);
      };
      Application.Run(form);
    }

    static void Serve(string pipeName, Form form, bool closeWithoutSaving) {
      NamedPipeServerStream pipe = CreateServer(pipeName);
      while (true) {
        pipe.WaitForConnection();
        // The next instance waits before this connection is served, so a client always finds one.
        NamedPipeServerStream next = CreateServer(pipeName);
        using (pipe) {
          try {
            Serve(pipe, form, closeWithoutSaving);
          } catch (SerializationException) {
            // A readiness check connects and sends nothing.
          }
        }
        pipe = next;
      }
    }

    static NamedPipeServerStream CreateServer(string pipeName) {
      return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
    }

    static void Serve(NamedPipeServerStream pipe, Form form, bool closeWithoutSaving) {
      object[] message = (object[]) new BinaryFormatter().Deserialize(pipe);
      IpcCommand command = (IpcCommand) message[0];
      if ((bool) message[1])
        form.BeginInvoke(new MethodInvoker(form.Activate));
      BinaryWriter writer = new BinaryWriter(pipe);
      if (command.Type == IpcCommandType.CheckFileSupport) {
        writer.Write((int) (IpcResult.OurFileSupported | IpcResult.TheirFileSupported | IpcResult.MergeFileSupported | IpcResult.BaseFileSupported));
        return;
      }
      writer.Write((int) IpcResult.OK);
      if (command.Listener != null)
        Answer(command.Listener, closeWithoutSaving ? String.Empty : command.Items[1].FileName);
    }

    static void Answer(PipeIdentifier listener, string path) {
      using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", listener.PipeName, PipeDirection.Out)) {
        pipe.Connect(10000);
        using (StreamWriter writer = new StreamWriter(pipe))
          writer.Write(path);
      }
    }
  }
}
