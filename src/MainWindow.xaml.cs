/*
 * Hosts the whole UI around one CbController that lives as long as the window. User input flows
 * into the controller through control events and key handlers. The controller's Changed event
 * flows back through Sync, which rebuilds the front panel only when the model changes and
 * otherwise just updates the selectors and check boxes. The syncing flag keeps Sync's own writes
 * from coming back as user changes. A 30 ms timer drives the panel and echo animations, the status
 * line and the toast timeout, and it is stopped before the controller is disposed on close.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CbSimulator;

/// <summary>
/// Main window: one CbController for the whole run, the front panel of the chosen model with the
/// echo chamber under it, the selectors above and the status line below. Controls are built in
/// code, as in NetworkWindow.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Field initializers run before the constructor body, so C.S is already available when the
    /// selectors below are filled.
    /// </summary>
    private readonly CbController C = new();
    private readonly ContentControl panelHost = new(), echoHost = new();
    private CbPanel? panel;
    private EchoPanel? echo;
    private readonly ComboBox model = new() { Width = 150 }, group = new() { Width = 120 };
    private readonly TextBox groupName = new() { Width = 130 };
    private readonly CheckBox echoBox = new() { Content = "Echo" }, noise = new() { Content = "Noise" }, swr = new() { Content = "SWR alarm" };
    private readonly TextBlock status = new() { Foreground = Gfx.Br("#C8CDD0"), Margin = new Thickness(10, 4, 10, 6) };
    private readonly TextBlock toast = new() { FontSize = 18, FontWeight = FontWeights.SemiBold, Foreground = Gfx.Br("#F2F4F6") };
    private readonly Border toastBox;
    private readonly DispatcherTimer timer = new() { Interval = TimeSpan.FromMilliseconds(30) };
    /// <summary>
    /// The moment after which the timer hides the toast. Each new message pushes it two seconds
    /// ahead.
    /// </summary>
    private DateTime toastUntil;
    /// <summary>True while Sync writes the controls, so their change events don't write back.</summary>
    private bool syncing;

    public MainWindow()
    {
        InitializeComponent();

        // first row: model, group, check boxes, network
        var top = Row();
        top.Children.Add(Caption("Model"));
        model.ItemsSource = Enum.GetValues<CbModel>();
        model.SelectedItem = C.S.Model;
        // Only a real CbModel chosen by the user reaches SetModel; the syncing flag filters out
        // Sync's own SelectedItem write.
        model.SelectionChanged += (_, _) => { if (!syncing && model.SelectedItem is CbModel m) C.SetModel(m); };
        top.Children.Add(model);
        top.Children.Add(Caption("Group"));
        // Replacing ItemsSource in Sync can drop the index to −1, and this check keeps that from
        // reaching SetGroup.
        group.SelectionChanged += (_, _) => { if (!syncing && group.SelectedIndex >= 0) C.SetGroup(group.SelectedIndex); };
        top.Children.Add(group);
        // The room follows the name, so two users pick the same group to hear each other.
        groupName.TextChanged += (_, _) => { if (!syncing) { C.Group.Name = groupName.Text; C.Touch(); } };
        top.Children.Add(groupName);
        // Click comes from the user only, never from Sync.
        echoBox.Click += (_, _) => C.EchoPresent = echoBox.IsChecked == true;
        // Noise and SWR alarm are written straight into C.S and followed by C.Touch, while the
        // echo box goes through the EchoPresent property.
        noise.Click += (_, _) => { C.S.Noise = noise.IsChecked == true; C.Touch(); };
        swr.Click += (_, _) => { C.S.SwrAlarm = swr.IsChecked == true; C.Touch(); };
        foreach (var cb in new[] { echoBox, noise, swr })
        {
            cb.Foreground = Gfx.Br("#E8EEF2"); cb.VerticalAlignment = VerticalAlignment.Center; cb.Margin = new Thickness(12, 0, 0, 0);
            top.Children.Add(cb);
        }
        var net = new Button { Content = "Network…", Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(14, 0, 0, 0) };
        // Only a dialog closed with a true result restarts the network. Closing or cancelling it
        // leaves the current connection untouched.
        net.Click += (_, _) => { if (new NetworkWindow(C.S) { Owner = this }.ShowDialog() == true) C.RestartNet(); };
        top.Children.Add(net);

        // second row: the four audio devices
        var dev = Row();
        // The device lists are read once, when the window is built.
        var ins = CbAudioEngine.InputDevices();
        var outs = CbAudioEngine.OutputDevices();
        Device(dev, "RX in", ins, () => C.S.RxIn, n => C.S.RxIn = n);
        Device(dev, "RX out", outs, () => C.S.RxOut, n => C.S.RxOut = n);
        Device(dev, "TX in", ins, () => C.S.TxIn, n => C.S.TxIn = n);
        Device(dev, "TX out", outs, () => C.S.TxOut, n => C.S.TxOut = n);

        // the panels, with the toasts over them
        toastBox = new Border
        {
            Child = toast, Background = Gfx.Br("#D0101214"), CornerRadius = new CornerRadius(6), Padding = new Thickness(16, 8, 16, 8),
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 12, 0, 0),
            IsHitTestVisible = false, Visibility = Visibility.Collapsed,
        };
        var panels = new StackPanel { Margin = new Thickness(10) };
        panels.Children.Add(panelHost);
        panels.Children.Add(echoHost);
        var stage = new Grid();
        stage.Children.Add(panels);
        stage.Children.Add(toastBox);

        var root = new StackPanel();
        root.Children.Add(top);
        root.Children.Add(dev);
        root.Children.Add(stage);
        root.Children.Add(status);
        Content = root;

        C.Changed += Sync;
        // Each message replaces any toast already showing and starts its two seconds again.
        C.Message += t => { toast.Text = t; toastBox.Visibility = Visibility.Visible; toastUntil = DateTime.Now.AddSeconds(2); };
        // Called directly so the panel, selectors and check boxes are filled before any Changed
        // event arrives.
        Sync();

        timer.Tick += (_, _) =>
        {
            panel?.Tick();
            // The echo panel object is kept after it is hidden, so the host's content, not the
            // field, decides whether it animates.
            if (echoHost.Content != null) echo?.Tick();
            // Line breaks in AudioError are turned into " · " separators so the status stays on
            // one line.
            status.Text = C.Info + "     " + C.NetStatus + (C.AudioError.Length > 0 ? "     " + C.AudioError.Replace(Environment.NewLine, "  ·  ") : "");
            if (toastBox.Visibility == Visibility.Visible && DateTime.Now > toastUntil) toastBox.Visibility = Visibility.Collapsed;
        };
        timer.Start();
        // Dispose saves the settings.
        Closed += (_, _) => { timer.Stop(); C.Dispose(); };
    }

    private static StackPanel Row() => new() { Orientation = Orientation.Horizontal, Margin = new Thickness(10, 8, 10, 0) };

    private static TextBlock Caption(string t) =>
        new() { Text = t, Foreground = Gfx.Br("#C8CDD0"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 6, 0) };

    /// <summary>A device list; a change stores the name and reopens the audio devices.</summary>
    private void Device(StackPanel row, string label, List<string> names, Func<string> get, Action<string> set)
    {
        row.Children.Add(Caption(label));
        // SelectedItem is set before the handler is attached, so the first selection does not
        // restart the audio. If the stored name is not in the list, the first entry is shown and
        // the stored name stays unchanged.
        var cb = new ComboBox { ItemsSource = names, Width = 170, SelectedItem = names.Contains(get()) ? get() : names[0] };
        cb.SelectionChanged += (_, _) => { if (cb.SelectedItem is string n) { set(n); C.RestartAudio(); } };
        row.Children.Add(cb);
    }

    private CbPanel? PanelFor(CbModel m) => m switch
    {
        CbModel.Alan48 => new AlanPanel(C),
        CbModel.ZodiacM5034 => new ZodiacPanel(C),
        CbModel.GalaxyPluto => new GalaxyPanel(C),
        CbModel.ColtExcalibur => new ColtPanel(C),
        CbModel.HyGainV => new HyGainPanel(C),
        CbModel.MagnumS9 => new MagnumPanel(C),
        CbModel.HamMultimode3 => new HamPanel(C),
        CbModel.ElbexMaster34 => new ElbexPanel(C),
        _ => null,
    };

    /// <summary>Brings the window up to the controller: panel of the model, echo, group selector and check boxes.</summary>
    private void Sync()
    {
        syncing = true;
        // The panel is rebuilt only when the model changes, so the existing panel, and its needle,
        // survive every other update. Tag records which model is currently shown.
        if (panel == null || panelHost.Tag is not CbModel shown || shown != C.S.Model)
        {
            // PanelFor returns null for a model it does not list, which leaves the host empty.
            // Because panel then stays null, every later Sync tries again.
            panelHost.Content = panel = PanelFor(C.S.Model);
            panelHost.Tag = C.S.Model;
        }
        // ??= creates the EchoPanel once and reuses it each time the echo is turned back on.
        echoHost.Content = C.EchoPresent ? echo ??= new EchoPanel(C) : null;
        model.SelectedItem = C.S.Model;
        var names = C.S.Groups.Select(g => g.Name).ToList();
        // Replacing ItemsSource only when the names differ avoids rebuilding the list, and losing
        // its selection, on every Sync.
        if (group.ItemsSource is not List<string> old || !old.SequenceEqual(names)) group.ItemsSource = names;
        group.SelectedIndex = C.S.CurrentGroup;
        // Assigning the same text again would move the caret to the start while the user is typing
        // a name.
        if (groupName.Text != C.Group.Name) groupName.Text = C.Group.Name;
        echoBox.IsChecked = C.EchoPresent;
        noise.IsChecked = C.S.Noise;
        swr.IsChecked = C.S.SwrAlarm;
        syncing = false;
    }

    // ---- keys: window level, not while a text box has the focus ----
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        // While a text box has focus, Space and the arrow keys are left for text editing.
        if (Keyboard.FocusedElement is TextBox) return;
        switch (e.Key)
        {
            // Auto-repeat is ignored, so holding Space keys the transmitter once and holding Ctrl
            // does not flip the lock back and forth.
            case Key.Space: if (!e.IsRepeat) C.SetPtt(true); break;
            case Key.LeftCtrl: if (!e.IsRepeat) C.ToggleLock(); break;
            // The arrow and page keys do repeat, stepping one channel or group per repeat.
            case Key.Up: C.StepChannel(1); break;
            case Key.Down: C.StepChannel(-1); break;
            case Key.PageUp: C.StepGroup(1); break;
            case Key.PageDown: C.StepGroup(-1); break;
            // Other keys return without setting Handled, so they still reach the focused control.
            default: return;
        }
        e.Handled = true;
    }

    protected override void OnPreviewKeyUp(KeyEventArgs e)
    {
        base.OnPreviewKeyUp(e);
        // Released wherever the focus went meanwhile.
        if (e.Key == Key.Space) C.SetPtt(false);
    }
}
