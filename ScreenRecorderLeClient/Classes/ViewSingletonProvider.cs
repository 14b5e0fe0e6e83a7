using ScreenRecorderLeClient.Views.Tools;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace ScreenRecorderLeClient.Classes
{
    /// <summary>
    /// The windows and session values that the views and view models share.
    /// </summary>
    public class ViewSingletonProvider
    {
        public static ViewSingletonProvider GetInstance { get; } = new ViewSingletonProvider();

        public MainWindow Main { get; set; }

        public FloatingWindow Floating { get; set; }

        public RegionPickerWindow RegionPicker { get; set; }

        public ProgressWindow Progress { get; set; }

        public DrawingBoard DrawingBoard { get; set; }

        public PipeChannel Pipe { get; set; } = new PipeChannel("ScreenRecorderLeClient");

        /// <summary>
        /// A/B group sent with every analytics event.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Where the purchase being reported started.
        /// </summary>
        public string SourcePayment { get; set; }
    }

    /// <summary>
    /// Single-instance channel: the first copy listens on a named pipe, and a later copy sends it
    /// "hadclient" before exiting, upon which the first shows its main window.
    /// </summary>
    public class PipeChannel
    {
        private readonly string name;

        public PipeChannel(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Listens on a background thread. Only one server may own the pipe, so in a second copy
        /// the listener ends at once and its Send reaches the first copy.
        /// </summary>
        public void Receive()
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var server = new NamedPipeServerStream(name, PipeDirection.In, 1))
                        {
                            server.WaitForConnection();
                            string msg = new StreamReader(server).ReadLine();
                            if (msg == "hadclient")
                            {
                                Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    var main = ViewSingletonProvider.GetInstance.Main;
                                    if (main != null)
                                    {
                                        Win32Helper.SetWindowUp(main);
                                    }
                                }));
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Send(string msg)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    client.Connect(1000);
                    using (var writer = new StreamWriter(client))
                    {
                        writer.WriteLine(msg);
                    }
                }
            }
            catch (Exception)
            {
                // No listener: the other copy is closing, so there is nobody to tell.
            }
        }
    }
}
