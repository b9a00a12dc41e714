// Stand-in for the shell library's helpers (namespace Devart.Shell): block hashes, line splitting,
// encoding and line-break detection, and running work on threads behind a wait dialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Devart.Shell {
  public static class HashUtils {
    public static int GetHashCode<T>(IList<T> list, Predicate<T> predicate) {
      int hash = 17;
      foreach (T item in list) {
        if (predicate(item))
          hash = unchecked(hash * 31 + (item == null ? 0 : item.GetHashCode()));
      }
      return hash;
    }
  }

  public static class StringSplitHelper {
    static readonly string[] LineBreaks = { "\r\n", "\n", "\r" };

    /// <summary>A text ending in a line break has an empty last line.</summary>
    public static string[] GetLines(string text) {
      return text.Split(LineBreaks, StringSplitOptions.None);
    }
  }

  public static class EncodingHelper {
    static readonly Encoding[] MarkedEncodings = { new UTF8Encoding(true), Encoding.Unicode, Encoding.BigEndianUnicode };

    /// <summary>
    /// A byte-order mark gives the encoding; valid UTF-8 gives UTF-8 without a mark; otherwise the
    /// encoding is null and the text is read with the default encoding.
    /// </summary>
    public static string ReadText(string path, out Encoding encoding) {
      byte[] bytes = File.ReadAllBytes(path);
      foreach (Encoding candidate in MarkedEncodings) {
        byte[] mark = candidate.GetPreamble();
        if (StartsWith(bytes, mark)) {
          encoding = candidate;
          return candidate.GetString(bytes, mark.Length, bytes.Length - mark.Length);
        }
      }
      try {
        string text = new UTF8Encoding(false, true).GetString(bytes);
        encoding = new UTF8Encoding(false);
        return text;
      } catch (DecoderFallbackException) {
        encoding = null;
        return Encoding.Default.GetString(bytes);
      }
    }

    static bool StartsWith(byte[] bytes, byte[] mark) {
      if (bytes.Length < mark.Length)
        return false;
      for (int i = 0; i < mark.Length; i++) {
        if (bytes[i] != mark[i])
          return false;
      }
      return true;
    }

    /// <summary>The first line break of the text; without one, Environment.NewLine if asked for.</summary>
    public static string GetNewLine(string text, bool defaultIfNone) {
      int index = text.IndexOfAny(new char[] { '\r', '\n' });
      if (index < 0)
        return defaultIfNone ? Environment.NewLine : null;
      if (text[index] == '\r' && index + 1 < text.Length && text[index + 1] == '\n')
        return "\r\n";
      return text.Substring(index, 1);
    }
  }

  public static class WaitExecutor {
    /// <summary>Runs the actions side by side on threads and returns when all have ended.</summary>
    public static void RunSilently(Action[] actions) {
      foreach (Thread thread in Start(actions))
        thread.Join();
    }

    /// <summary>
    /// Runs the actions side by side on threads behind a modal dialog centred on the point (on the
    /// screen for Point.Empty); false when Cancel was pressed, which aborts them.
    /// </summary>
    public static bool Run(string title, string description, Point center, Action[] actions) {
      using (Form dialog = new Form())
      using (Timer timer = new Timer()) {
        dialog.Text = title;
        dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
        dialog.MinimizeBox = dialog.MaximizeBox = dialog.ShowInTaskbar = false;
        dialog.ClientSize = new Size(360, 80);
        Label label = new Label();
        label.Text = description;
        label.SetBounds(12, 12, 336, 20);
        Button cancel = new Button();
        cancel.Text = "Cancel";
        cancel.DialogResult = DialogResult.Cancel;
        cancel.SetBounds(273, 45, 75, 23);
        dialog.Controls.AddRange(new Control[] { label, cancel });
        dialog.CancelButton = cancel;
        if (center == Point.Empty) {
          dialog.StartPosition = FormStartPosition.CenterScreen;
        } else {
          dialog.StartPosition = FormStartPosition.Manual;
          dialog.Location = new Point(center.X - dialog.Width / 2, center.Y - dialog.Height / 2);
        }

        List<Thread> threads = null;
        dialog.Load += delegate {
          threads = Start(actions);
          timer.Start();
        };
        timer.Interval = 50;
        timer.Tick += delegate {
          if (threads.TrueForAll(delegate(Thread thread) { return !thread.IsAlive; }))
            dialog.DialogResult = DialogResult.OK;
        };
        if (dialog.ShowDialog() == DialogResult.OK)
          return true;
        foreach (Thread thread in threads)
          thread.Abort();
        return false;
      }
    }

    static List<Thread> Start(Action[] actions) {
      List<Thread> threads = new List<Thread>();
      foreach (Action action in actions) {
        Thread thread = new Thread(new ThreadStart(action));
        thread.IsBackground = true;
        thread.Start();
        threads.Add(thread);
      }
      return threads;
    }
  }
}
