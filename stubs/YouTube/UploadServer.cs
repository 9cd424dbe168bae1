// Stand-in for YouTube's resumable upload server and Google's sign-in: signs in any account with a user name and a password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace YouTube
{
	public class UploadServer
	{
		public static void Main(string[] args)
		{
			Start(args[0], args[1]).Join();
		}

		public static Thread Start(string prefix, string folder)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Directory.CreateDirectory(folder);
			Thread thread = new Thread(delegate () { Serve(listener, folder); });
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}

		public static void Serve(HttpListener listener, string folder)
		{
			Dictionary<string, XElement> videos = new Dictionary<string, XElement>();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				HttpListenerRequest request = context.Request;
				HttpListenerResponse response = context.Response;
				string account = Encoding.UTF8.GetString(Convert.FromBase64String((request.Headers["Authorization"] ?? "Basic ").Substring(6)));
				int colon = account.IndexOf(':');
				if (colon < 1 || colon == account.Length - 1)
					response.StatusCode = 401;
				else if (request.HttpMethod == "POST")
				{
					string id = Guid.NewGuid().ToString("N").Substring(0, 11);
					videos[id] = XElement.Load(request.InputStream);
					response.RedirectLocation = "/resumable/upload/" + id;
				}
				else
				{
					string id = Path.GetFileName(request.Url.AbsolutePath);
					ContentRangeHeaderValue range = ContentRangeHeaderValue.Parse(request.Headers["Content-Range"]);
					using (FileStream file = new FileStream(Path.Combine(folder, id), FileMode.OpenOrCreate))
					{
						file.Position = range.From.Value;
						request.InputStream.CopyTo(file);
					}
					if (range.To + 1 < range.Length)
						response.StatusCode = 308;
					else
					{
						videos[id].Add(new XElement("VideoId", id), new XElement("State", "processing"), new XElement("WatchPage", "http://www.youtube.com/watch?v=" + id));
						response.StatusCode = 201;
						// Sends the stored metadata as plain XML, not the Atom entry that YouTube
						// returns.
						videos[id].Save(response.OutputStream);
					}
				}
				response.Close();
			}
		}
	}
}
