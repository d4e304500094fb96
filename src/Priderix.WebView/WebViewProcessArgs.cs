/*
 * Converts the helper process's command line to and from typed settings. Every option has the form
 * --priderix-name=value: Parse reads it by matching that prefix, and ToString writes it with
 * spaces between options. Parse requires the process id and a non-empty channel name and throws
 * InvalidOperationException otherwise; the other options are optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WindowsPriderix.Services;

namespace Priderix.WebView
{
	/// <summary>
	/// Represents shared process arguments.
	/// </summary>
	public class WebViewProcessArgs
	{
		/// <summary>
		/// The argument name prefix.
		/// </summary>
		private const string ArgumentNamePrefix = "priderix";

		/// <summary>
		/// The PID argument name.
		/// </summary>
		private const string ProcessIdArgumentName = "pid";

		/// <summary>
		/// The channel argument name.
		/// </summary>
		private const string ChannelArgumentName = "channel";

		private const string ProfileArgumentName = "profile";

		private const string ProxyTypeArgumentName = "proxytype";

		private const string ProxyAddressArgumentName = "proxyaddress";

		private const string ProxyPortArgumentName = "proxyport";

		/// <summary>
		/// Gets or sets the PID.
		/// </summary>
		public Int32 ProcessId { get; set; }

		/// <summary>
		/// Gets or sets the name of the channel.
		/// </summary>
		public String ChannelName { get; set; }

		/// <summary>
		/// Relative path; Main joins it to the local application data folder to make the profile
		/// directory.
		/// </summary>
		public string ProfilePath { get; set; }

		public string ProxyAddress { get; set; }

		public int ProxyPort { get; set; }

		public ProxyType ProxyType { get; set; }

		/// <summary>
		/// Each argument is tested against the prefixes in order and the first match wins. A
		/// repeated option overwrites the earlier value, and arguments that match none, such as CEF
		/// switches, are skipped. For example "--priderix-proxyport=8080" sets ProxyPort to 8080.
		/// </summary>
		public static WebViewProcessArgs Parse(IEnumerable<string> args)
		{
			// ProxyType starts as System, so a missing or non-numeric proxy type keeps that value.
			var processArgs = new WebViewProcessArgs
				{
					ProxyType = ProxyType.System
				};
			// Presence of the pid is tracked separately because ProcessId is 0 both when it is
			// absent and when it is given as 0.
			bool found = false;

			string pidString = GetArgumentString(GetArgumentName(ProcessIdArgumentName));
			string channelString = GetArgumentString(GetArgumentName(ChannelArgumentName));
			string profileString = GetArgumentString(GetArgumentName(ProfileArgumentName));
			string proxyTypeString = GetArgumentString(GetArgumentName(ProxyTypeArgumentName));
			string proxyaddressString = GetArgumentString(GetArgumentName(ProxyAddressArgumentName));
			string proxyportString = GetArgumentString(GetArgumentName(ProxyPortArgumentName));
			foreach (string arg in args)
			{
				if (arg.StartsWith(pidString))
				{
					string value = arg.Substring(pidString.Length);
					// Int32.Parse throws on a non-numeric or out-of-range value, so a bad pid
					// fails the whole parse, whereas proxy type and port use TryParse and keep
					// their defaults.
					processArgs.ProcessId = Int32.Parse(value);
					found = true;
					continue;
				}
				if (arg.StartsWith(channelString))
				{
					processArgs.ChannelName = arg.Substring(channelString.Length);
					continue;
				}
				if (arg.StartsWith(profileString))
				{
					processArgs.ProfilePath = arg.Substring(profileString.Length);
					continue;
				}
				if (arg.StartsWith(proxyTypeString))
				{
					int proxyType;
					if (Int32.TryParse(arg.Substring(proxyTypeString.Length), out proxyType))
					{
						// The cast accepts any integer, including ones that name no ProxyType
						// member.
						processArgs.ProxyType = (ProxyType) proxyType;
					}
					continue;
				}
				if (arg.StartsWith(proxyaddressString))
				{
					processArgs.ProxyAddress = arg.Substring(proxyaddressString.Length);
					continue;
				}
				if (arg.StartsWith(proxyportString))
				{
					int value;
					if (Int32.TryParse(arg.Substring(proxyportString.Length), out value))
					{
						processArgs.ProxyPort = value;
					}
				}
			}

			if (!found)
			{
				throw new InvalidOperationException("Argument ProcessId required.");
			}
			// An argument of just "--priderix-channel=" yields an empty name and is rejected here.
			if (String.IsNullOrEmpty(processArgs.ChannelName))
			{
				throw new InvalidOperationException("Argument ChannelName required.");
			}

			return processArgs;
		}

		/// <summary>
		/// Gets full argument string.
		/// </summary>
		/// <param name="argumentName">The argument name.</param>
		/// <returns>The full argument string.</returns>
		private static String GetArgumentString(String argumentName)
		{
			return String.Format("--{0}=", argumentName);
		}

		/// <summary>
		/// Always writes pid, channel, profile and proxy type, in that order, then the address if
		/// non-empty and the port if above zero. For example pid 42, channel "a", profile "p", type
		/// 0, port 0 gives "--priderix-pid=42 --priderix-channel=a --priderix-profile=p
		/// --priderix-proxytype=0".
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			AppendArgument(sb, ProcessIdArgumentName, ProcessId.ToString());
			AppendArgument(sb, ChannelArgumentName, ChannelName);
			AppendArgument(sb, ProfileArgumentName, ProfilePath);
			AppendArgument(sb, ProxyTypeArgumentName, ((int)ProxyType).ToString());
			if (!string.IsNullOrEmpty(ProxyAddress))
				AppendArgument(sb, ProxyAddressArgumentName, ProxyAddress);
			if (ProxyPort > 0)
				AppendArgument(sb, ProxyPortArgumentName, ProxyPort.ToString());

			return sb.ToString();
		}

		/// <summary>
		/// Appends the specified argument to StringBuilder.
		/// </summary>
		/// <param name="sb">The StringBuilder.</param>
		/// <param name="name">The argument name.</param>
		/// <param name="value">The argument value.</param>
		/// <returns>The StringBuilder.</returns>
		private static StringBuilder AppendArgument(StringBuilder sb, string name, string value)
		{
			// A space is added only when the text is non-empty and does not already end in
			// whitespace, so the result never starts with a space.
			if (sb.Length > 0 && !Char.IsWhiteSpace(sb[sb.Length - 1]))
			{
				sb.Append(' ');
			}

			sb.Append("--");
			sb.Append(GetArgumentName(name));
			sb.Append("=");
			sb.Append(value);

			return sb;
		}

		/// <summary>
		/// Gets argument name with prefix.
		/// </summary>
		private static string GetArgumentName(string name)
		{
			if (null == name)
			{
				throw new ArgumentNullException("name");
			}

			// With the current non-empty prefix, "pid" becomes "priderix-pid"; an empty prefix
			// would leave names bare.
			if (String.IsNullOrEmpty(WebViewProcessArgs.ArgumentNamePrefix))
			{
				return name;
			}

			return WebViewProcessArgs.ArgumentNamePrefix + "-" + name;
		}
	}
}
