/*
 * Checks the menu and login code: the menu put on the host's menu bar and the side panel it opens,
 * the link command run in a separate host process, and the user file, cache, digest and login
 * state. Answering runs an action while a Windows Forms timer closes each message box it shows,
 * reading the text from a private field by reflection. CheckState is driven through a loopback
 * listener set as the default web proxy, so its request can be read without reaching any server.
 * Tests that write the user file clear it first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.AutoCAD.Interop;
using MELROLOR.UserLogin;
using MELROLOR.xsFoldBar;
using Xunit;

namespace MELROLOR.Tests
{
    public class MenuAndUserLoginTests
    {
        /// <summary>
        /// This is the single visible form holding a ModernFoldBar, or null; SingleOrDefault throws
        /// if two such forms are shown.
        /// </summary>
        private static Form Palette => System.Windows.Forms.Application.OpenForms.Cast<Form>().SingleOrDefault(f => f.Visible && f.Controls.OfType<ModernFoldBar>().Any());

        /// <summary>Runs the action, closing each message box it shows; gives back the boxes' texts.</summary>
        private static List<string> Answering(Action action)
        {
            var texts = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Boxes are matched by type name and copied to a list, so closing them does
                    // not change the collection being enumerated.
                    foreach (var box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // If the private field msgbox_text is missing, GetField returns null and
                        // GetValue throws.
                        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                // The timer only ticks while a message loop runs, which happens while a box from
                // the action is shown modally.
                action();
            }
            return texts;
        }

        [Fact]
        public void LoadingPutsTheMenuOnTheBarAndItsFirstItemOpensTheSidePanel()
        {
            var d = new Drawing();
            var menu = ((AcadMenuGroups)Autodesk.AutoCAD.ApplicationServices.Application.MenuGroups).MenuBar.Single();
            Assert.Equal(new[] { "开启侧边菜单", null, "版本更新", null, "访问官网" }, menu.Items.Select(i => i.Label));
            // The macro starts with the Ctrl+C character and ends with a space that enters the
            // command.
            Assert.Equal("\u0003_showMenu ", menu.Items[0].Macro);
            // MENU lists the items, and "1" runs the first, whose macro prints as _showMenu and
            // opens the panel.
            var output = d.Type("MENU", "1");
            Assert.Contains("  3 访问官网", output);
            Assert.Contains("命令: _showMenu", output);
            Assert.NotNull(Palette);
        }

        [Fact]
        public void LoadingAgainRefillsTheExistingMenu()
        {
            new Drawing();
            CheckFun.ClearUserFile();
            // Loading the assembly a second time still leaves one menu with the same five items.
            new AcadHost.CommandTable().Load(typeof(FoldBarApp).Assembly);
            var menu = ((AcadMenuGroups)Autodesk.AutoCAD.ApplicationServices.Application.MenuGroups).MenuBar.Single();
            Assert.Equal(new[] { "开启侧边菜单", null, "版本更新", null, "访问官网" }, menu.Items.Select(i => i.Label));
        }

        [Fact]
        public void ShowMenuOpensThePaintedFoldBar()
        {
            new Drawing().Type("showMenu");
            var form = Palette;
            var bar = form.Controls.OfType<ModernFoldBar>().Single();
            var title = bar.Controls.OfType<Label>().Single(l => !(l is ModernBaseItem));
            Assert.Equal(0, title.Top);
            Assert.Equal(11, bar.Controls.OfType<ModernBaseItem>().Count());
            Assert.Contains(bar.Controls.OfType<ModernBaseItem>(), i => i.Text == "流水布孔");

            // Pending paints run before the screen copy, so the captured pixels show the drawn
            // bar.
            System.Windows.Forms.Application.DoEvents();
            var area = form.RectangleToScreen(bar.Bounds);
            using (var shot = new Bitmap(area.Width, area.Height))
            {
                using (var g = Graphics.FromImage(shot))
                    g.CopyFromScreen(area.Location, Point.Empty, area.Size);
                var item = bar.Controls.OfType<ModernBaseItem>().First();
                // A pixel 5 from the right edge and 2 below the top of the first item must have
                // the item background colour.
                Assert.Equal(ThemePalette.ItemBackColor.ToArgb(), shot.GetPixel(item.Right - 5, item.Top + 2).ToArgb());
                var band = Enumerable.Range(0, title.Width).SelectMany(x => Enumerable.Range(0, title.Height).Select(y => shot.GetPixel(x, y))).ToList();
                // The title is taken as painted when more than half of its pixels have the group
                // title background colour and over 20 are dark (red below 128).
                Assert.True(band.Count(c => c.ToArgb() == ThemePalette.GroupTitleBackColor.ToArgb()) > band.Count / 2, "title background not painted");
                Assert.True(band.Count(c => c.R < 128) > 20, "title text not painted");
            }
        }

        [Fact]
        public void OpenUrlAndItsMenuItemHandTheSiteToTheLauncherBesideTheHost()
        {
            // started from another folder, as the README's start command is
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            var info = new System.Diagnostics.ProcessStartInfo("mono", $"\"{Path.Combine(dir, "AcadHost.exe")}\" \"{Path.Combine(dir, "MELROLOR.dll")}\"")
            { WorkingDirectory = Path.GetTempPath(), UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var host = System.Diagnostics.Process.Start(info))
            {
                // openUrl and then item 3 of MENU each start the launcher, so the site's address
                // line must appear twice, which splits the output into three parts.
                host.StandardInput.Write("openUrl\nMENU\n3\nQUIT\n");
                host.StandardInput.Close();
                var output = host.StandardOutput.ReadToEnd();
                // the launcher runs on its own, so its line may land after the next prompt
                Assert.Equal(3, output.Split(new[] { "https://www.hole-portal.example/\n" }, StringSplitOptions.None).Length);
            }
        }

        [Fact]
        public void UserFileIsWrittenReadAndCleared()
        {
            CheckFun.ClearUserFile();
            Assert.True(CheckFun.WriteUserFile("o-n1|http://head|nick|2"));
            // Reading the file back gives the written line with a trailing space, and after
            // clearing it gives null.
            Assert.Equal("o-n1|http://head|nick|2 ", CheckFun.ReadUserFile());
            CheckFun.ClearUserFile();
            Assert.Null(CheckFun.ReadUserFile());
        }

        [Fact]
        public void Md5GivesLowerHexWithLeadingZeros()
        {
            // The MD5 of "abc" in lowercase hex, where 09 checks that leading zeros of each byte
            // are kept.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CheckFun.MD5("abc"));
        }

        [Fact]
        public void CacheIsSetReadAndRemoved()
        {
            var info = new UserInfoStr { OpenId = "o-n1", XSTK = 2 };
            CheckFun.SetCache(info);
            // Assert.Same shows the cache keeps the same instance rather than a copy.
            Assert.Same(info, CheckFun.GetCache());
            CheckFun.RemoveCache();
            Assert.Null(CheckFun.GetCache());
        }

        [Fact]
        public async Task CheckStateAsksTheNamedServerAndKeepsNobodyLoggedInWhenItCannotBeReached()
        {
            // Port 0 lets the system choose a free port; the task reads only the first line of the
            // first connection.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var request = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                    return new StreamReader(client.GetStream()).ReadLine();
            });
            var proxy = WebRequest.DefaultWebProxy;
            // All web requests now go through the local listener, so an HTTPS request shows up as
            // a CONNECT line naming the host and port 443.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                CheckFun.ClearUserFile();
                CheckFun.WriteUserFile("o-n1|http://head|nick|1");
                var boxes = Answering(CheckFun.CheckState);
                // The listener closes the connection after one line, so the request fails and
                // CheckState shows its network-failure box.
                Assert.StartsWith("CONNECT www.hole-portal.example:443", await request);
                Assert.Single(boxes);
                Assert.EndsWith("网络连接失败!", boxes[0]);
                Assert.False(LoginSession.Instance.IsLoggedIn);
                // The failure keeps the user file as it was, while the session stays logged out.
                Assert.Equal("o-n1|http://head|nick|1 ", CheckFun.ReadUserFile());
            }
            finally
            {
                // The proxy, the listener and the user file are restored even when an assertion
                // fails, so later tests start from the same state.
                WebRequest.DefaultWebProxy = proxy;
                listener.Stop();
                CheckFun.ClearUserFile();
            }
        }

        [Fact]
        public void CheckStateAsksNoServerForAForeignOrBrokenLine()
        {
            CheckFun.ClearUserFile();
            CheckFun.WriteUserFile("wx1|http://head|nick|1");
            // The "wx1" line gets no request and no box, and the file is left alone.
            Assert.Empty(Answering(CheckFun.CheckState));
            Assert.Equal("wx1|http://head|nick|1 ", CheckFun.ReadUserFile());

            // Writing again replaces the line; with "x" in the last field no box is shown, the
            // file is cleared and nobody is logged in.
            CheckFun.WriteUserFile("o-n1|http://head|nick|x");
            Assert.Empty(Answering(CheckFun.CheckState));
            Assert.Null(CheckFun.ReadUserFile());
            Assert.False(LoginSession.Instance.IsLoggedIn);
        }

        [Fact]
        public void SubscriberRefusesWithoutALogin()
        {
            bool allowed = true;
            // With no login the call returns false and shows exactly one message box.
            var boxes = Answering(() => allowed = CheckFun.Subscriber());
            Assert.False(allowed);
            Assert.Equal(new[] { "请先微信扫码登录" }, boxes);
        }
    }
}
