// Stand-in for XDMessaging (not served by the registry; its HighPerformanceUI mode uses Windows
// messages): only the members that PrintServer and MobileDeviceProcess call. A message crosses
// processes as a file in a folder per channel under the temp path, and is delivered once, in the
// order sent, to the listener registered on that channel.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using XDMessaging.Entities.Listeners;

namespace XDMessaging
{
    public enum XDTransportMode
    {
        HighPerformanceUI
    }

    public class XDMessagingClient
    {
        public Broadcasters Broadcasters { get; } = new Broadcasters();

        public Listeners Listeners { get; } = new Listeners();

        internal static string ChannelFolder(string channel)
        {
            string folder = Path.Combine(Path.GetTempPath(), "XDMessaging", channel);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    public class Broadcasters
    {
        public IXDBroadcaster GetBroadcasterForMode(XDTransportMode mode) => new FileBroadcaster();
    }

    public class Listeners
    {
        public IXDListener GetListenerForMode(XDTransportMode mode) => new FileListener();
    }

    public interface IXDBroadcaster
    {
        void SendToChannel(string channelName, string message);
    }

    /// <summary>
    /// Names each message file by time and sequence, so that the listener reads them in order.
    /// </summary>
    internal class FileBroadcaster : IXDBroadcaster
    {
        private static long sequence;

        public void SendToChannel(string channelName, string message)
        {
            string folder = XDMessagingClient.ChannelFolder(channelName);
            string name = $"{DateTime.UtcNow.Ticks:D20}-{Interlocked.Increment(ref sequence):D10}-{Guid.NewGuid():N}";
            string writing = Path.Combine(folder, name + ".tmp");
            File.WriteAllText(writing, message, new UTF8Encoding(false));
            File.Move(writing, Path.Combine(folder, name + ".msg"));
        }
    }

    /// <summary>
    /// Watches the folder of each registered channel on a background thread. A message file is
    /// claimed by renaming it, so that it is delivered once.
    /// </summary>
    internal class FileListener : IXDListener
    {
        public event EventHandler<XDMessageEventArgs> MessageReceived;

        public void RegisterChannel(string channelName)
        {
            string folder = XDMessagingClient.ChannelFolder(channelName);
            new Thread(() =>
            {
                while (true)
                {
                    foreach (string file in Directory.GetFiles(folder, "*.msg").OrderBy(name => name, StringComparer.Ordinal))
                    {
                        string claimed = file + ".read";
                        try
                        {
                            File.Move(file, claimed);
                        }
                        catch (IOException)
                        {
                            continue;
                        }
                        string message = File.ReadAllText(claimed, Encoding.UTF8);
                        File.Delete(claimed);
                        MessageReceived?.Invoke(this, new XDMessageEventArgs(new DataGram(channelName, message)));
                    }
                    Thread.Sleep(50);
                }
            }) { IsBackground = true }.Start();
        }
    }
}

namespace XDMessaging.Entities.Listeners
{
    public interface IXDListener
    {
        event EventHandler<XDMessageEventArgs> MessageReceived;

        void RegisterChannel(string channelName);
    }

    public class XDMessageEventArgs : EventArgs
    {
        public XDMessageEventArgs(DataGram dataGram)
        {
            DataGram = dataGram;
        }

        public DataGram DataGram { get; private set; }
    }

    public class DataGram
    {
        public DataGram(string channel, string message)
        {
            Channel = channel;
            Message = message;
        }

        public string Channel { get; private set; }

        public string Message { get; private set; }
    }
}
