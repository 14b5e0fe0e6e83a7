/*
 * Runs the installer UI inside the Burn engine. Run builds the window, hooks its engine handlers
 * before Detect so the detect events reach them, and publishes the cached uninstaller path as a
 * Burn variable.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Universal.Installer.UI.Views;
using System.Windows;

namespace Universal.Installer.UI
{
    public class CustomBootstrapper : BootstrapperApplication
    {
        private MainWindow Main { get; set; }
        protected override void Run()
        {
            this.Main = new MainWindow(this);//--新版页面界面
            Main.RegisteredEvents();
            Main.SetBurnVariable("UNINSTALLER_PATH", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Package Cache\\" + Engine.StringVariables["WixBundleProviderKey"] + "\\ScreenRecorder.exe");//--新版取值(ScreenRecord--录屏类软件(实际使用检测字符串)
            this.Engine.Detect();
            Main.Show();
            // Blocks until the window calls Dispatcher.InvokeShutdown; only then does the engine
            // quit with code 0.
            System.Windows.Threading.Dispatcher.Run();
            Engine.Quit(0);
        }
    }
}
