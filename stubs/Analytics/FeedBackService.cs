// Stand-in for the BelviLix_UserFeedBack feedback SDK: a small dialog built in code, whose answers
// are handed back instead of being sent.
using System.Windows;
using System.Windows.Controls;
using BelviLixAnalysisUnite.Utils;

namespace BelviLix_UserFeedBack;

public class FeedBackResult
{
    public string CustomKind { get; set; }
    public string Evaluation { get; set; }
    public string ContactNo { get; set; }
}

public class FeedBackService
{
    public static FeedBackService Instance { get; } = new FeedBackService();

    /// <summary>
    /// Asks for feedback; mode 2 asks a VIP user, 1 a user whose offer has run out, 0 anyone else.
    /// Returns the answers, or null when the dialog is closed without sending.
    /// </summary>
    public FeedBackResult ShowFeedBackWindows(int mode)
    {
        string question = mode == 2 ? "您对会员服务满意吗？" : mode == 1 ? "您为什么没有开通会员？" : "您对录屏软件满意吗？";
        var kind = new ComboBox { ItemsSource = new[] { "功能建议", "使用问题", "其他" }, SelectedIndex = 0 };
        var evaluation = new ComboBox { ItemsSource = new[] { "满意", "一般", "不满意" }, SelectedIndex = 0 };
        var details = new TextBox { Height = 60, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true };
        var contact = new TextBox();
        var send = new Button { Content = "提交", IsDefault = true, Padding = new Thickness(16, 4, 16, 4), Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
        var panel = new StackPanel { Margin = new Thickness(16) };
        foreach (var (label, box) in new (string, Control)[] { (question, evaluation), ("反馈类型", kind), ("说明", details), ("联系方式（选填）", contact) })
        {
            panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 8, 0, 4) });
            panel.Children.Add(box);
        }
        panel.Children.Add(send);
        var window = new Window
        {
            Title = "意见反馈", Width = 320, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen, Content = panel
        };
        var owner = Application.Current?.MainWindow;
        if (owner != null && owner.IsLoaded)
        {
            window.Owner = owner;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        send.Click += (s, e) => window.DialogResult = true;
        if (window.ShowDialog() != true) return null;

        var result = new FeedBackResult
        {
            CustomKind = (string)kind.SelectedItem,
            Evaluation = (string)evaluation.SelectedItem,
            ContactNo = contact.Text.Trim()
        };
        EventLog.Write("FeedBack", result.CustomKind, $"mode={mode} {result.Evaluation} {details.Text} {result.ContactNo}");
        return result;
    }
}
