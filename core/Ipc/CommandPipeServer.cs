using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Telsavex.Core.Constants;
using Telsavex.Core.Models;
using Telsavex.Core.Utils;

namespace Telsavex.Core.Ipc
{
    /// <summary>
    /// Takes text commands from other programs ("connect [subId] [protocol]", "disconnect"), sent
    /// through the named pipe or written to Key/Command.txt in the program's folder by a second
    /// launch with arguments.
    /// </summary>
    public class CommandPipeServer
    {
        private string _name = string.Empty;
        private FileSystemWatcher? _watcher;

        public event EventHandler<CommandModel>? ReceiveCommand;

        /// <summary>
        /// Listens for one command a connection. Several servers may share the pipe name, as each
        /// sign-in starts one.
        /// </summary>
        public void Start(string pipeName, string name)
        {
            _name = name;
            _ = Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        using var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In,
                            NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                        await pipe.WaitForConnectionAsync();
                        using var reader = new StreamReader(pipe);
                        Receive(await reader.ReadToEndAsync());
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log($"{_name} command pipe stopped: {ex.Message}");
                }
            });
        }

        public void TxtCommandReceive()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Key");
            Directory.CreateDirectory(folder);
            _watcher = new FileSystemWatcher(folder, "Command.txt");
            _watcher.Created += OnCommandFile;
            _watcher.Changed += OnCommandFile;
            _watcher.EnableRaisingEvents = true;
        }

        private void OnCommandFile(object sender, FileSystemEventArgs e)
        {
            string text;
            try
            {
                text = File.ReadAllText(e.FullPath);
                // An empty file is still being written: its next change brings the command.
                if (string.IsNullOrWhiteSpace(text))
                    return;
                File.Delete(e.FullPath);
            }
            catch (IOException)
            {
                // Still being written, or already taken on an earlier event.
                return;
            }
            Receive(text);
        }

        private void Receive(string text)
        {
            var words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            ReceiveCommand?.Invoke(this, new CommandModel
            {
                Cmd = words[0].ToLowerInvariant(),
                SubId = words.Length > 1 ? words[1] : string.Empty,
                Protocol = words.Length > 2 && Enum.TryParse<VPNProtocol>(words[2], true, out var protocol) ? protocol : VPNProtocol.EMPTY
            });
        }
    }
}
