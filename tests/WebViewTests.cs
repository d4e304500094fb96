/*
 * Tests the web view layer: the helper's command-line arguments, a helper process started without
 * a parent service, proxy switches reaching CEF, and commands going from WebViewService through
 * the helper form's plug back to a socket's events. It also covers link handling in WebControlEx
 * and text passing through ProcessConnectivity. The tests share static state: the CEF runtime,
 * ProcessConnectivity.Instance, PriderixController.OpenMail and the client's channel field. The
 * assembly attribute therefore runs them one at a time. Loopback stands in the channel so that
 * calls made on the helper side reach a handler in this process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Priderix.Controls;
using Priderix.WebView;
using WindowsPriderix;
using WindowsPriderix.Services;
using WindowsPriderix.Services.BrowserServices;
using Xilium.CefGlue;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

namespace Priderix.Tests
{
    // Mono has no net.pipe client channel: this hands the helper's calls to the parent's handler in process.
    class Loopback : RealProxy, System.Runtime.Remoting.IRemotingTypeInfo
    {
        /// <summary>
        /// The handler that calls on IWebViewServiceHandler are forwarded to.
        /// </summary>
        readonly object _target;

        Loopback(object target) : base(typeof(IWebViewServiceHandler)) { _target = target; }

        public string TypeName { get; set; }

        /// <summary>
        /// Answering true lets the transparent proxy be cast to any type, including the type of the
        /// field it is stored in.
        /// </summary>
        public bool CanCastTo(Type type, object o) { return true; }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // Reads of State get Opened. Methods declared on IWebViewServiceHandler run on the
            // handler with the same arguments, and any other call returns null.
            object result = call.MethodName == "get_State" ? CommunicationState.Opened
                : call.MethodBase.DeclaringType == typeof(IWebViewServiceHandler) ? call.MethodBase.Invoke(_target, call.Args) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        public static void Connect(WebViewServiceHandler handler)
        {
            WebViewHandlerClient.Initialize("loopback");
            // The proxy is stored after Initialize, so it replaces whatever Initialize left in the
            // private static _channel.
            typeof(WebViewHandlerClient).GetField("_channel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, new Loopback(handler).GetTransparentProxy());
        }
    }

    public class WebViewTests
    {
        /// <summary>
        /// A fixed five rounds of CEF and WinForms work, enough for the page loads and events these
        /// tests wait on.
        /// </summary>
        internal static void RunLoop()
        {
            for (int i = 0; i < 5; i++)
            {
                CefRuntime.DoMessageLoopWork();
                Application.DoEvents();
            }
        }

        [Fact]
        public void ProcessArgsAreWrittenAndParsedBack()
        {
            var args = new WebViewProcessArgs { ProcessId = 42, ChannelName = "c1", ProfilePath = "Profile", ProxyType = ProxyType.Manual, ProxyAddress = "localhost", ProxyPort = 3128 };
            // ToString joins the switches with spaces, so splitting on spaces must give back equal
            // arguments. Leaving out the process id or the channel name must throw, with the
            // missing property's name in the message.
            var parsed = WebViewProcessArgs.Parse(args.ToString().Split(' '));
            Assert.Equal(args.ToString(), parsed.ToString());
            Assert.Equal(ProxyType.Manual, parsed.ProxyType);
            Assert.Contains("ProcessId", Assert.Throws<InvalidOperationException>(() => WebViewProcessArgs.Parse(new[] { "--priderix-channel=c1" })).Message);
            Assert.Contains("ChannelName", Assert.Throws<InvalidOperationException>(() => WebViewProcessArgs.Parse(new[] { "--priderix-pid=42" })).Message);
        }

        [Fact]
        public void HelperStartsFromCommandLineLogsProxyAndStopsWithoutParentService()
        {
            // A fresh profile name gives a new folder, so the helper.log read below holds only
            // this run.
            string profile = "PriderixTest" + Guid.NewGuid().ToString("N");
            var helper = Process.Start(new ProcessStartInfo("mono",
                "Priderix.WebView.exe --priderix-pid=" + Process.GetCurrentProcess().Id + " --priderix-channel=none --priderix-profile=" + profile
                + " --priderix-proxytype=1 --priderix-proxyaddress=localhost --priderix-proxyport=3128") { UseShellExecute = false });
            // With channel "none" there is no parent service, so the helper must stop within a
            // minute with a nonzero exit code. Its log shows the start, proxytype=1 read as
            // Manual, and the fatal error.
            Assert.True(helper.WaitForExit(60000));
            Assert.NotEqual(0, helper.ExitCode);
            string log = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), profile, "helper.log"));
            Assert.Contains("Priderix.Helper starting...", log);
            Assert.Contains("Proxy set to Manual - localhost:3128", log);
            Assert.Contains("FATAL|Main          |Unknown error.", log);
        }

        [Fact]
        public void ProxySettingsReachCefCommandLine()
        {
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new PriderixCefApp(ProxyType.Manual, "localhost", 3128));
            // A manual proxy becomes the proxy-server switch "host:port", while the system proxy
            // leaves the switch unset.
            Assert.Equal("localhost:3128", CefCommandLine.Global.GetSwitchValue("proxy-server"));
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new PriderixCefApp(ProxyType.System, "localhost", 3128));
            Assert.Null(CefCommandLine.Global.GetSwitchValue("proxy-server"));
        }

        [Fact]
        public void ServiceCommandsReachViewAndViewEventsReachSocket()
        {
            // Unique handler, helper and service names keep each run apart.
            var handler = new WebViewServiceHandler("h" + Guid.NewGuid().ToString("N"));
            Loopback.Connect(handler);
            var socket = new WebViewSocket(new Uri("https://priderix.com/"));
            socket.CreateControl();
            Uri source = null;
            string title = null, navigation = null;
            // These events are raised through the handler for the socket whose SocketId the
            // service is given.
            socket.DomReady += (s, e) => source = socket.Source;
            socket.TitleReceived += (s, e) => title = e.Title;
            socket.BeginNavigation += (s, e) => navigation = e.Url;
            using (var form = new WebViewHelperForm(new WebViewProcessArgs { ProcessId = Process.GetCurrentProcess().Id, ChannelName = "f" + Guid.NewGuid().ToString("N") }))
            {
                var service = new WebViewService("s" + Guid.NewGuid().ToString("N"), form);
                service.CreateWebView(socket.SocketId, new Uri("https://priderix.com/a"));
                CefRuntime.DoMessageLoopWork();
                // Windows shows the helper form minimized, which creates the plug's handle; Mono hangs showing it.
                var plug = form.Controls.OfType<WebViewPlug>().Single(p => p.SocketId == socket.SocketId);
                Assert.NotEqual(IntPtr.Zero, plug.Handle);
                RunLoop();
                Assert.Equal(new Uri("https://priderix.com/a"), source);
                Assert.Equal("https://priderix.com/a", title);
                Assert.Equal("https://priderix.com/a", navigation);

                // The view is kept so that later checks read the address the plug's view shows
                // after each command.
                var view = plug.WebView;
                service.LoadURL(socket.SocketId, new Uri("https://priderix.com/b"));
                RunLoop();
                Assert.Equal("https://priderix.com/b", view.Address);
                service.GoBack(socket.SocketId);
                RunLoop();
                Assert.Equal(new Uri("https://priderix.com/a"), source);
                service.GoForward(socket.SocketId);
                RunLoop();
                Assert.Equal("https://priderix.com/b", view.Address);
                // Cleared so that only a fresh DOM ready from Reload can set it back.
                source = null;
                service.Reload(socket.SocketId);
                RunLoop();
                Assert.Equal(new Uri("https://priderix.com/b"), source);

                // Commands for an unknown socket id must be ignored, leaving the view at /b.
                service.LoadURL(Guid.NewGuid(), new Uri("https://priderix.com/c"));
                service.GoBack(Guid.NewGuid());
                RunLoop();
                Assert.Equal("https://priderix.com/b", view.Address);
            }
        }

        [Fact]
        public void MailLinksAndExternalLinksLeaveTheView()
        {
            string opened = null;
            // The static OpenMail hook is saved and restored before the assertions, so later tests
            // use the original.
            var openMail = PriderixController.OpenMail;
            PriderixController.OpenMail = id => opened = id;
            var view = new WebControlEx { HandledExternalLinks = new HardcodedExternalLinkHandlingConfiguration().GetHandledUrls(), StartUrl = "https://priderix.com/" };
            view.CreateControl();
            RunLoop();
            // An outlook: link must hand its id to OpenMail, and a handled external link must
            // leave the view; both keep the view at its start page.
            view.LoadURL("outlook:00AB12");
            view.LoadURL("https://win.priderix.com/download");
            RunLoop();
            PriderixController.OpenMail = openMail;
            Assert.Equal("00AB12", opened);
            Assert.Equal("https://priderix.com/", view.Address);
        }

        [Fact]
        public void TextWrittenReachesReader()
        {
            var received = new ManualResetEventSlim();
            var failed = new ManualResetEventSlim();
            string data = null;
            EventHandler<ProcessConnectivity.DataRecivedEventArgs> onData = (s, e) =>
            {
                // The first text makes the subscriber throw, so the test then checks that reading
                // goes on and delivers the next text.
                if (e.Data == "first") { failed.Set(); throw new InvalidOperationException("subscriber failed"); }
                data = e.Data;
                received.Set();
            };
            ProcessConnectivity.Instance.DataRecived += onData;
            ProcessConnectivity.Instance.StartRead();
            ProcessConnectivity.Instance.Write("first");
            Assert.True(failed.Wait(5000));
            Thread.Sleep(500); // on Mono a text written before the reader listens again is dropped
            ProcessConnectivity.Instance.Write("00AB12");
            Assert.True(received.Wait(5000));
            ProcessConnectivity.Instance.DataRecived -= onData;
            Assert.Equal("00AB12", data);
        }
    }
}
