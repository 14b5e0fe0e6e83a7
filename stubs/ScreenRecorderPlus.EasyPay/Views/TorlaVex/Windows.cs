// Stand-in for the billing and sign-in library (ScreenRecorderPlus.EasyPay): its windows, built in code.
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;

namespace ScreenRecorderPlus.EasyPay.Views.TorlaVex;

/// <summary>Signs a local user in, or the signed-in user out.</summary>
public class PersonalCenterWindow : Window
{
    public PersonalCenterWindow()
    {
        Title = "个人中心";
        var panel = EasyPayWindow.Setup(this);
        if (PaymentConfig.NPUser == null)
        {
            var name = new TextBox { Margin = new Thickness(0, 4, 0, 12) };
            panel.Children.Add(new TextBlock { Text = "用户名" });
            panel.Children.Add(name);
            EasyPayWindow.AddButton(panel, "登录", () =>
            {
                if (name.Text.Trim().Length == 0) return;
                EasyPayHelper.SignIn(name.Text.Trim());
                Close();
            });
            Loaded += (s, e) => name.Focus();
        }
        else
        {
            panel.Children.Add(new TextBlock { Text = "已登录：" + LyUserInfo.Instance.EvritraID, Margin = new Thickness(0, 0, 0, 12) });
            EasyPayWindow.AddButton(panel, "退出登录", () =>
            {
                EasyPayHelper.SignOut();
                Close();
            });
        }
    }
}

/// <summary>Says that membership cannot be bought in this build.</summary>
public class VipWindow : Window
{
    public VipWindow()
    {
        Title = "VIP";
        var panel = EasyPayWindow.Setup(this);
        panel.Children.Add(new TextBlock { Text = "此版本不提供购买。", Margin = new Thickness(0, 0, 0, 12) });
        EasyPayWindow.AddButton(panel, "确定", Close);
        // Tells the app the user has entered the VIP page; the app decides whether its first-entry
        // promotion is due and shows it over this window.
        Loaded += (s, e) => Messenger.Default.Send<Window>(this, "FirstEnterVIP");
    }
}

internal static class EasyPayWindow
{
    internal static StackPanel Setup(Window window)
    {
        window.Width = 280;
        window.SizeToContent = SizeToContent.Height;
        window.ResizeMode = ResizeMode.NoResize;
        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var panel = new StackPanel { Margin = new Thickness(16) };
        window.Content = panel;
        return panel;
    }

    internal static void AddButton(Panel panel, string text, System.Action click)
    {
        var button = new Button { Content = text, IsDefault = true, Padding = new Thickness(16, 4, 16, 4), HorizontalAlignment = HorizontalAlignment.Right };
        button.Click += (s, e) => click();
        panel.Children.Add(button);
    }

    /// <summary>Shows the window modally over owner, or over the main window.</summary>
    internal static void ShowDialog(Window window, Window owner)
    {
        owner ??= Application.Current?.MainWindow;
        if (owner != null && owner != window && owner.IsLoaded) window.Owner = owner;
        else window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        window.ShowDialog();
    }
}
