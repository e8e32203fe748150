/*
 * Shows a modal dialog for the network mode, host and port in AppSettings. The settings are
 * written only when OK passes validation, and Cancel leaves them unchanged. Changing the mode
 * swaps the host and port between the public broker defaults and the custom UDP default. The
 * selected index, 0 to 3, follows the order of the mode items and is stored as NetMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CbSimulator
{
    // Network configuration window. Users can talk over the local network (without a server), through a
    // custom UDP server or through a public MQTT relay; they hear each other when they are on the SAME
    // group and channel.
    public sealed class NetworkWindow : Window
    {
        private readonly ComboBox mode = new ComboBox();
        private readonly TextBox host = new TextBox();
        private readonly TextBox port = new TextBox();

        public NetworkWindow(AppSettings s)
        {
            Title = "Network – communication between users";
            Width = 540;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var sp = new StackPanel { Margin = new Thickness(14) };
            sp.Children.Add(new TextBlock
            {
                Text = "Two users can hear each other if they use the SAME GROUP NAME and the SAME CHANNEL (capitalization does not matter). Whoever transmits is received by everyone else on the same group/channel.",
                TextWrapping = TextWrapping.Wrap
            });
            sp.Children.Add(new TextBlock { Text = "Mode.", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 12, 0, 2) });
            mode.ItemsSource = new string[] { "Deactivated", "LAN – same local network (without a server)", "Custom UDP server (CbRelay)", "Public relay – Internet (no ports to open)" };
            // A saved value outside 0..3 selects the nearest valid item.
            mode.SelectedIndex = Math.Clamp(s.NetMode, 0, 3);
            sp.Children.Add(mode);
            sp.Children.Add(new TextBlock { Text = "Server address (public MQTT relay or your own UDP server)", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 10, 0, 2) });
            host.Text = s.NetHost;
            sp.Children.Add(host);
            sp.Children.Add(new TextBlock { Text = "UDP Port", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 10, 0, 2) });
            port.Text = s.NetPort.ToString();
            sp.Children.Add(port);
            sp.Children.Add(new TextBlock
            {
                Text = "Public relay: uses a free MQTT broker (default: broker.hivemq.com, port 8883 TLS). You do not need to open any ports or keep a server running. The voice data is encrypted using a key derived from the group name plus the channel: Those who are not familiar with them cannot listen. Public brokers are free and come with no guarantees of availability." +
                       "Your own UDP server: launch CbRelay on a PC with UDP port 47800 open.",
                Foreground = Brushes.Gray, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0)
            });
            // The handler is attached after the initial selection is set, so opening the dialog
            // does not rewrite the saved host or port.
            mode.SelectionChanged += (_, _) =>
            {
                int sel = mode.SelectedIndex;
                if (sel == 3)  // public relay: suggest the free default broker; port 8883 is TLS-only
                {
                    // The broker defaults are filled in only if the host is blank or the port is
                    // still the UDP default, so a broker the user typed with its own port is kept.
                    if (string.IsNullOrWhiteSpace(host.Text) || port.Text == CbNetwork.DefaultPort.ToString()) { host.Text = CbNetwork.PublicBroker; port.Text = CbNetwork.PublicPort.ToString(); }
                }
                else if (sel == 2 && port.Text == CbNetwork.PublicPort.ToString())  // back on the custom server: restore a plain-UDP field
                {
                    if (host.Text == CbNetwork.PublicBroker) host.Text = "";
                    port.Text = CbNetwork.DefaultPort.ToString();
                }
            };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 90, Margin = new Thickness(0, 14, 8, 0) };
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 90, Margin = new Thickness(0, 14, 0, 0) };
            ok.Click += (_, _) =>
            {
                // The port must parse and lie in 1..65535. For example, "0", "70000" and "abc" are
                // rejected and the dialog stays open.
                if (!int.TryParse(port.Text, out int p) || p < 1 || p > 65535) { MessageBox.Show(this, "Invalid port."); return; }
                // A host is required only for the custom UDP server. LAN and public relay modes
                // accept a blank host.
                if (mode.SelectedIndex == 2 && string.IsNullOrWhiteSpace(host.Text)) { MessageBox.Show(this, "Enter the server address."); return; }
                // The host is saved trimmed. Setting DialogResult closes a dialog opened with
                // ShowDialog and returns true to the caller.
                s.NetMode = mode.SelectedIndex; s.NetHost = host.Text.Trim(); s.NetPort = p; DialogResult = true;
            };
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            row.Children.Add(ok); row.Children.Add(cancel);
            sp.Children.Add(row);
            Content = sp;
        }
    }
}
