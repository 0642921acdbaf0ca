// A stand-in for osu!framework: the window of the headless host. It stands in for the keyboard, mouse and screen:
// it reads one command a line (from standard input unless given another reader) and prints what the screen shows.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace osu.Framework.Platform
{
    public class HeadlessWindow : IWindow
    {
        public string Title { get; set; } = string.Empty;

        public CursorState CursorState { get; set; }

        public event Action<string> DragDrop;

        /// <summary>Where the command lines come from; read on a background thread once the host runs. Null reads nothing (lines come only from <see cref="Enqueue"/>).</summary>
        public TextReader Input { get; set; } = Console.In;

        /// <summary>Where the <c>screen</c> command and unknown commands print.</summary>
        public TextWriter Output { get; set; } = Console.Out;

        private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private Thread reader;
        private volatile bool inputEnded;

        /// <summary>Adds a command line, as if it had been read from the input.</summary>
        public void Enqueue(string line) => lines.Enqueue(line);

        internal void StartReading()
        {
            if (reader != null || Input == null)
                return;

            reader = new Thread(() =>
            {
                string line;
                while ((line = Input.ReadLine()) != null)
                    lines.Enqueue(line);
                inputEnded = true;
            }) { IsBackground = true, Name = "command input" };
            reader.Start();
        }

        internal bool TryGetLine(out string line) => lines.TryDequeue(out line);

        /// <summary>The input has ended and every line read from it has been taken.</summary>
        internal bool InputEnded => inputEnded && lines.IsEmpty;

        internal void RaiseDragDrop(string path) => DragDrop?.Invoke(path);
    }
}
