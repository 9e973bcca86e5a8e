using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;

namespace Overlay;

/// <summary>
/// Reads the game server's messages from the connection's stream: UTF-8 JSON objects, each ended by
/// the same terminator SendLineAsync appends (StringTable.GetString72()). Every complete message is
/// parsed and handed to MessageHandlers.DispatchAsync, which picks the handler by its type key. The
/// read loop runs until Stop, Shutdown or the end of the stream.
/// </summary>
public sealed class PacketReader
{
    private readonly Stream stream;
    private readonly CancellationTokenSource cancel = new CancellationTokenSource();

    public PacketReader(Stream stream)
    {
        this.stream = stream;
    }

    public void Start()
    {
        Task.Run(ReadLoopAsync);
    }

    /// <summary>Ends the read loop; the stream stays open.</summary>
    public void Stop()
    {
        try { cancel.Cancel(); } catch { }
    }

    /// <summary>Ends the read loop and closes the stream, so a read in progress returns at once.</summary>
    public void Shutdown()
    {
        Stop();
        try { stream.Close(); } catch { }
    }

    private async Task ReadLoopAsync()
    {
        string terminator = StringTable.GetString72();
        Decoder decoder = Encoding.UTF8.GetDecoder();
        byte[] buffer = new byte[8192];
        char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
        StringBuilder pending = new StringBuilder();
        try
        {
            while (!cancel.IsCancellationRequested)
            {
                int read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token).ConfigureAwait(false);
                if (read <= 0)
                {
                    break;
                }
                // The decoder keeps a character split across two reads until its last byte arrives.
                int count = decoder.GetChars(buffer, 0, read, chars, 0);
                pending.Append(chars, 0, count);
                string text = pending.ToString();
                int start = 0;
                int end;
                while ((end = text.IndexOf(terminator, start, StringComparison.Ordinal)) >= 0)
                {
                    await DispatchAsync(text.Substring(start, end - start)).ConfigureAwait(false);
                    start = end + terminator.Length;
                }
                pending.Remove(0, start);
            }
        }
        catch (Exception ex) when (!(ex is OperationCanceledException))
        {
            if (!cancel.IsCancellationRequested)
            {
                try { Logger.Log(StringTable.GetString1831(), ex, null); } catch { }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Parses one message and hands a copy of its root to the dispatcher; the handlers use it later on
    /// the UI thread, after the document here is gone. A message that is not JSON, or whose handler
    /// fails, is logged and the loop goes on.
    /// </summary>
    private static async Task DispatchAsync(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }
        try
        {
            JsonElement root;
            using (JsonDocument document = JsonDocument.Parse(message))
            {
                root = document.RootElement.Clone();
            }
            await MessageHandlers.DispatchAsync(root).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            try { Logger.Log(StringTable.GetString1831(), ex, message.Substring(0, Math.Min(80, message.Length))); } catch { }
        }
    }
}
