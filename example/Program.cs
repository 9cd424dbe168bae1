// The start: does vvvv's part for the YouTube node. Sets its pins from arguments "Pin Name=value", bangs Send,
// evaluates a frame every 50 ms until Finished Uploading or an error, then prints the outputs.
using System;
using System.Threading;
using VVVV.Hosting;
using VVVV.Nodes;

namespace Example
{
	class Program
	{
		static void Main(string[] args)
		{
			PluginHost host = new PluginHost(new NetworkYouTubeNode());
			// Splits at the first '=', so a value may itself contain '='; an argument without '='
			// throws.
			foreach (string arg in args)
				host.Set(arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1));
			// Send counts as changed only in the first frame, because Evaluate clears every change
			// flag after it.
			host.Set("Send", "true");
			do
			{
				host.Evaluate();
				Thread.Sleep(50);
			}
			while (!(bool)host.Get("Finished Uploading") && !host.ErrorLogged);
			foreach (string pin in new string[] { "Progress", "VideoInformation Response", "YouTube URL", "Finished Uploading" })
				Console.WriteLine(pin + ": " + host.Get(pin));
		}
	}
}
