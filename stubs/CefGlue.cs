// Stand-in for Xilium.CefGlue and Xilium.CefGlue.WindowsForms, the .NET binding of CEF (the Chromium
// renderer), which no registry serves here. It draws nothing: it keeps CEF's single-threaded task loop and
// its global command line, and its browsers pass each navigation through the client's request handler,
// then finish it as a page without content would (address, a title that is the URL, load end).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace Xilium.CefGlue
{
	public enum CefThreadId { UI }

	public enum CefLogSeverity { Default }

	public sealed class CefMainArgs
	{
		public CefMainArgs(string[] args) { }
	}

	public sealed class CefSettings
	{
		public bool SingleProcess { get; set; }
		public bool MultiThreadedMessageLoop { get; set; }
		public string LogFile { get; set; }
		public CefLogSeverity LogSeverity { get; set; }
		public string CachePath { get; set; }
	}

	public sealed class CefCommandLine
	{
		private readonly Dictionary<string, string> _switches = new Dictionary<string, string>();

		public static CefCommandLine Global { get; private set; }

		public void AppendSwitch(string name, string value) { _switches[name] = value; }

		public string GetSwitchValue(string name) { return _switches.TryGetValue(name, out var value) ? value : null; }

		internal static void Process(CefApp app)
		{
			var commandLine = new CefCommandLine();
			app.BeforeCommandLineProcessing("", commandLine);
			Global = commandLine;
		}
	}

	public abstract class CefApp
	{
		protected virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine) { }

		internal void BeforeCommandLineProcessing(string processType, CefCommandLine commandLine) { OnBeforeCommandLineProcessing(processType, commandLine); }
	}

	public abstract class CefTask
	{
		protected abstract void Execute();

		internal void Run() { Execute(); }
	}

	internal sealed class ActionTask : CefTask
	{
		private readonly Action _action;

		public ActionTask(Action action) { _action = action; }

		protected override void Execute() { _action(); }
	}

	public static class CefRuntime
	{
		private static readonly Stopwatch _clock = Stopwatch.StartNew();
		private static readonly List<KeyValuePair<long, CefTask>> _tasks = new List<KeyValuePair<long, CefTask>>();

		/// <summary>
		/// Load does nothing here, while CefGlue's loads the native CEF library and checks that its
		/// version matches.
		/// </summary>
		public static void Load() { }

		// Every process that runs this stand-in is the browser process.
		public static int ExecuteProcess(CefMainArgs args, CefApp application) { return -1; }

		/// <summary>
		/// Initialize ignores the settings (single process, cache, log file) and only runs the
		/// app's command-line hook, while CefGlue's starts CEF with them.
		/// </summary>
		public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application) { CefCommandLine.Process(application); }

		/// <summary>
		/// Shutdown does nothing, while CefGlue's shuts CEF down.
		/// </summary>
		public static void Shutdown() { }

		public static bool PostTask(CefThreadId threadId, CefTask task) { return PostTask(threadId, task, 0); }

		/// <summary>
		/// Tasks here wait in a list until DoMessageLoopWork runs on whatever thread calls it, and
		/// posting always reports true; CefGlue's hands them to CEF's own UI thread.
		/// </summary>
		public static bool PostTask(CefThreadId threadId, CefTask task, long delay)
		{
			lock (_tasks) _tasks.Add(new KeyValuePair<long, CefTask>(_clock.ElapsedMilliseconds + delay, task));
			return true;
		}

		// Runs on the calling thread each task that is due, those that the tasks post included.
		public static void DoMessageLoopWork()
		{
			while (true)
			{
				CefTask task = null;
				lock (_tasks)
				{
					int index = _tasks.FindIndex(t => t.Key <= _clock.ElapsedMilliseconds);
					if (index < 0) return;
					task = _tasks[index].Value;
					_tasks.RemoveAt(index);
				}
				task.Run();
			}
		}
	}

	public abstract class CefClient
	{
		protected virtual CefRequestHandler GetRequestHandler() { return null; }

		internal CefRequestHandler RequestHandler { get { return GetRequestHandler(); } }
	}

	public abstract class CefRequestHandler
	{
		protected virtual bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect) { return false; }

		/// <summary>
		/// userGesture and isRedirect are always passed as false in this stub, unlike CEF, which
		/// reports the real values.
		/// </summary>
		internal bool BeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request) { return OnBeforeBrowse(browser, frame, request, false, false); }
	}

	public sealed class CefRequest
	{
		internal CefRequest(string url) { Url = url; }

		public string Url { get; }
	}

	public sealed class CefBrowserHost
	{
		/// <summary>
		/// Focus and zoom calls do nothing in this stub, unlike CefGlue's, which pass them on to
		/// the browser.
		/// </summary>
		public void SendFocusEvent(bool setFocus) { }

		public void SetFocus(bool focus) { }

		public void SetZoomLevel(double value) { }
	}

	public sealed class CefFrame
	{
		private readonly CefBrowser _browser;

		internal CefFrame(CefBrowser browser) { _browser = browser; }

		public bool IsMain { get { return true; } }

		public string Name { get { return ""; } }

		public string Url { get; internal set; }

		public void LoadUrl(string url) { _browser.Navigate(url, -1); }

		// A page without content has nothing for a script to act on.
		public void ExecuteJavaScript(string code, string url, int line) { }
	}

	public sealed class CefBrowser
	{
		private readonly CefClient _client;
		private readonly Action<CefFrame> _loaded;
		private readonly CefBrowserHost _host = new CefBrowserHost();
		private readonly CefFrame _mainFrame;
		private readonly List<string> _history = new List<string>();
		private int _index = -1;

		internal CefBrowser(CefClient client, Action<CefFrame> loaded)
		{
			_client = client;
			_loaded = loaded;
			_mainFrame = new CefFrame(this);
		}

		public CefBrowserHost GetHost() { return _host; }

		public CefFrame GetMainFrame() { return _mainFrame; }

		public void GoBack() { if (_index > 0) Navigate(_history[_index - 1], _index - 1); }

		public void GoForward() { if (_index < _history.Count - 1) Navigate(_history[_index + 1], _index + 1); }

		public void Reload() { if (_index >= 0) Navigate(_history[_index], _index); }

		// Navigates on the UI thread to a history entry, or to a new one when index is -1.
		internal void Navigate(string url, int index)
		{
			CefRuntime.PostTask(CefThreadId.UI, new ActionTask(delegate
			{
				var handler = _client.RequestHandler;
				if (handler != null && handler.BeforeBrowse(this, _mainFrame, new CefRequest(url))) return;
				if (index < 0)
				{
					_history.RemoveRange(_index + 1, _history.Count - _index - 1);
					_history.Add(url);
					index = _history.Count - 1;
				}
				_index = index;
				_mainFrame.Url = url;
				_loaded(_mainFrame);
			}));
		}
	}
}

namespace Xilium.CefGlue.WindowsForms
{
	public class CefWebClient : CefClient
	{
		public CefWebClient(CefWebBrowser core) { }
	}

	public sealed class TitleChangedEventArgs : EventArgs
	{
		internal TitleChangedEventArgs(string title) { Title = title; }

		public string Title { get; }
	}

	public sealed class LoadEndEventArgs : EventArgs
	{
		internal LoadEndEventArgs(CefFrame frame) { Frame = frame; }

		public CefFrame Frame { get; }
	}

	public class CefWebBrowser : Control
	{
		public string StartUrl { get; set; }

		public CefBrowser Browser { get; private set; }

		public event EventHandler BrowserCreated;

		public event EventHandler<TitleChangedEventArgs> TitleChanged;

		public event EventHandler<LoadEndEventArgs> LoadEnd;

		protected virtual CefWebClient CreateWebClient() { return new CefWebClient(this); }

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			var client = CreateWebClient();
			CefRuntime.PostTask(CefThreadId.UI, new ActionTask(delegate
			{
				Browser = new CefBrowser(client, OnLoaded);
				BrowserCreated?.Invoke(this, EventArgs.Empty);
				if (!string.IsNullOrEmpty(StartUrl)) Browser.GetMainFrame().LoadUrl(StartUrl);
			}));
		}

		private void OnLoaded(CefFrame frame)
		{
			TitleChanged?.Invoke(this, new TitleChangedEventArgs(frame.Url));
			LoadEnd?.Invoke(this, new LoadEndEventArgs(frame));
		}
	}
}
