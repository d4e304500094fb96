using System;
using Xilium.CefGlue;

namespace Priderix.WebView
{
	/// <summary>
	/// Represents UI-thread task based on CefTask. Used for executing code on UI thread.
	/// </summary>
  internal sealed class UITask : CefTask
  {
	  /// <summary>
	  /// The action to execute.
	  /// </summary>
		private readonly Action _action;
		
		/// <summary>
		/// Runs specified action on UI thread.
		/// </summary>
		/// <param name="action">The action to execute.</param>
    public static void Run(Action action)
    {
			// Returns at once; the action runs later on the CEF UI thread. One-argument calls bind
			// here, since C# prefers the overload that needs no optional parameter.
			CefRuntime.PostTask(CefThreadId.UI, new UITask(action));
    }

		/// <summary>
		/// Runs specified action on UI thread with specified delay.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="delay">The delay in milliseconds.</param>
		public static void Run(Action action, long delay = 0)
		{
			CefRuntime.PostTask(CefThreadId.UI, new UITask(action), delay);
		}

		/// <summary>
		/// Initializes a new instance of the UITask class.
		/// </summary>
		/// <param name="action">The action to execute.</param>
    private UITask(Action action)
    {
      _action = action;
    }

		/// <summary>
		/// Executes the task.
		/// </summary>
    protected override void Execute()
    {
      // Exceptions from the action are not caught here.
      _action();
    }
  }
}
