/*
 * An about window that, once loaded, hides the title bar's minimize, maximize and close buttons,
 * leaving its own button handler to close it. Its hyperlinks open through the shell, and a
 * separate link starts a mail client to compose a new message.
 */
using System;
using System.Diagnostics;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Nordetra.Models;
using Nordetra.Repository;
using MessageBox = System.Windows.MessageBox;
using Image = System.Windows.Controls.Image;

namespace Nordetra.Views.Main {
    /// <summary>
    /// Interaction logic for AboutUsView.xaml
    /// </summary>
    public partial class AboutUsView : DXWindow {
        public event EventHandler<MessageEventArgs> NewMessage;

        public AboutUsView() {
            InitializeComponent();
            // The title-bar buttons are parts of the window's applied template, so they are looked
            // up in the visual tree once the window has loaded.
            this.Loaded += new RoutedEventHandler(Form_Loaded);
        }


        private void Form_Loaded(object sender, RoutedEventArgs e) {
            // Each button is made transparent and ignores hit testing instead of being collapsed,
            // so it keeps its layout space but cannot be clicked; the cast assumes each found part
            // is a Button.
            Button buttonOfDX = (Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_Minimize.ToString());
            buttonOfDX.IsHitTestVisible = false;
            buttonOfDX.Opacity = 0;

            buttonOfDX = (Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_Maximize.ToString());
            buttonOfDX.IsHitTestVisible = false;
            buttonOfDX.Opacity = 0;

            buttonOfDX = (Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_CloseButton.ToString());
            buttonOfDX.IsHitTestVisible = false;
            buttonOfDX.Opacity = 0;

        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // UseShellExecute lets the operating system open the URI with its default handler;
            // marking the event handled stops the hyperlink from navigating on its own.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void sent_mail(object sender, RequestNavigateEventArgs e) {
            try {
                // Any failure to start the executable, such as it not being found, is caught and
                // shown in a message box rather than thrown.
                ProcessStartInfo sInfo = new ProcessStartInfo {
                    FileName = "outlook.exe",
                    Arguments = @"/c ipm.note /m helpdesk@vendor.example",
                    UseShellExecute = true
                };

                System.Diagnostics.Process proc = new System.Diagnostics.Process { StartInfo = sInfo };
                proc.Start();
            } catch (Exception ex) {
                MessageBox.Show("Unable to open Outlook.\n" + ex.Message, "Error");
            }
            // Set on both success and failure, so the hyperlink never tries to navigate to its own
            // target.
            e.Handled = true;
        }
    }
}
