using System;
using System.Windows;

namespace AccountExample
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();
            new ExampleAppManager().Start();
            app.Run(new MainWindow());
        }
    }
}
