// Stand-in for Google's GData .NET client library: the members that the YouTube node uses, over HTTP with plain XML.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Google.GData.Client;
using Google.GData.Extensions.MediaRss;
using Google.YouTube;
using Microsoft.AspNetCore.StaticFiles;

namespace Google.GData.Client
{
	public class GDataCredentials
	{
		public string Username, Password;

		public GDataCredentials(string username, string password)
		{
			Username = username;
			Password = password;
		}
	}

	public class Authenticator
	{
		public string DeveloperKey;
		protected GDataCredentials FCredentials;

		public void ApplyAuthenticationToRequest(HttpRequestMessage request)
		{
			// Sends the user name and password as Basic credentials on every request, where
			// GData's ClientLogin sends a token it got from Google's sign-in.
			request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(FCredentials.Username + ":" + FCredentials.Password)));
			request.Headers.Add("X-GData-Key", "key=" + DeveloperKey);
		}
	}

	public class ClientLoginAuthenticator : Authenticator
	{
		/// <summary>
		/// The application and service names are ignored here; the real authenticator uses them to
		/// sign in.
		/// </summary>
		public ClientLoginAuthenticator(string applicationName, string serviceName, GDataCredentials credentials)
		{
			FCredentials = credentials;
		}
	}

	public static class ServiceNames
	{
		public const string YouTube = "youtube";
	}

	public class MediaFileSource
	{
		public string FileName, ContentType;

		public MediaFileSource(string fileName, string contentType)
		{
			FileName = fileName;
			ContentType = contentType;
		}

		public static string GetContentTypeForFileName(string fileName)
		{
			string contentType;
			new FileExtensionContentTypeProvider().TryGetContentType(fileName, out contentType);
			return contentType;
		}
	}

	public class AtomLink
	{
		public string HRef, Rel;

		public AtomLink(string href)
		{
			HRef = href;
		}
	}

	public class AsyncOperationProgressEventArgs : ProgressChangedEventArgs
	{
		public long Position;
		public Uri Uri;
		public string HttpVerb;

		public AsyncOperationProgressEventArgs(int progressPercentage, object userState) : base(progressPercentage, userState)
		{
		}
	}

	public class AsyncOperationCompletedEventArgs : AsyncCompletedEventArgs
	{
		public Stream ResponseStream;

		public AsyncOperationCompletedEventArgs(Stream responseStream, Exception error, object userState) : base(error, false, userState)
		{
			ResponseStream = responseStream;
		}
	}
}

namespace Google.GData.Client.ResumableUpload
{
	public class ResumableUploader
	{
		public const string CreateMediaRelation = "http://schemas.google.com/g/2005#resumable-create-media";
		public event EventHandler<AsyncOperationProgressEventArgs> AsyncOperationProgress;
		public event EventHandler<AsyncOperationCompletedEventArgs> AsyncOperationCompleted;
		int FChunkSize;

		public ResumableUploader(int chunkSize)
		{
			FChunkSize = chunkSize;
		}

		public void InsertAsync(Authenticator authenticator, Video entry, object userState)
		{
			Task.Run(delegate ()
			{
				try
				{
					Upload(authenticator, entry, userState);
				}
				catch (Exception ex)
				{
					AsyncOperationCompleted(this, new AsyncOperationCompletedEventArgs(null, ex, userState));
				}
			});
		}

		void Upload(Authenticator authenticator, Video entry, object userState)
		{
			// The metadata is plain XML with these element names, not the Atom entry with media
			// elements that the real uploader sends.
			XElement metadata = new XElement("entry", new XElement("Title", entry.Title), new XElement("Description", entry.Description),
				new XElement("Keywords", entry.Keywords), new XElement("Private", entry.Private));
			foreach (MediaCategory category in entry.Tags)
				metadata.Add(new XElement("Category", new XAttribute("scheme", category.Scheme), category.Value));
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, entry.Links.Find(delegate (AtomLink link) { return link.Rel == CreateMediaRelation; }).HRef);
			request.Content = new StringContent(metadata.ToString(), Encoding.UTF8, "application/atom+xml");
			using (HttpClient client = new HttpClient())
			using (FileStream file = File.OpenRead(entry.MediaSource.FileName))
			{
				HttpResponseMessage response = Send(client, authenticator, request);
				Uri uri = new Uri(request.RequestUri, response.Headers.Location);
				byte[] chunk = new byte[FChunkSize * 1024 * 1024];
				long position = 0;
				do
				{
					int count = file.Read(chunk, 0, chunk.Length);
					request = new HttpRequestMessage(HttpMethod.Put, uri);
					request.Content = new ByteArrayContent(chunk, 0, count);
					request.Content.Headers.ContentType = new MediaTypeHeaderValue(entry.MediaSource.ContentType);
					request.Content.Headers.ContentRange = new ContentRangeHeaderValue(position, position + count - 1, file.Length);
					response = Send(client, authenticator, request);
					position += count;
					AsyncOperationProgress(this, new AsyncOperationProgressEventArgs((int)(position * 100 / file.Length), userState) { Position = position, Uri = uri, HttpVerb = "PUT" });
				}
				while (position < file.Length);
				AsyncOperationCompleted(this, new AsyncOperationCompletedEventArgs(response.Content.ReadAsStream(), null, userState));
			}
		}

		static HttpResponseMessage Send(HttpClient client, Authenticator authenticator, HttpRequestMessage request)
		{
			authenticator.ApplyAuthenticationToRequest(request);
			HttpResponseMessage response = client.Send(request);
			if ((int)response.StatusCode >= 400)
				throw new HttpRequestException("The server answered " + (int)response.StatusCode + " " + response.ReasonPhrase);
			return response;
		}
	}
}

namespace Google.GData.Extensions.MediaRss
{
	public class MediaCategory
	{
		public string Value, Scheme;

		public MediaCategory(string value, string scheme)
		{
			Value = value;
			Scheme = scheme;
		}
	}
}

namespace Google.YouTube
{
	public class Video
	{
		public string Title, Description, Keywords, VideoId, Summary, Status;
		public bool Private;
		public List<MediaCategory> Tags = new List<MediaCategory>();
		public List<AtomLink> Links = new List<AtomLink>();
		public MediaFileSource MediaSource;
		public Uri WatchPage;

		public Video YouTubeEntry
		{
			get { return this; }
		}
	}

	public class YouTubeRequestSettings
	{
		/// <summary>
		/// Both arguments are ignored in this stub, unlike the real settings, which keep them for
		/// later requests.
		/// </summary>
		public YouTubeRequestSettings(string applicationName, string developerKey)
		{
		}
	}

	public class YouTubeRequest
	{
		public YouTubeRequest(YouTubeRequestSettings settings)
		{
		}

		public Video ParseVideo(Stream stream)
		{
			// Reads the plain XML that the upload server returns, not an Atom entry as the real
			// parser does.
			XElement entry = XElement.Load(stream);
			Video video = new Video();
			video.Title = (string)entry.Element("Title");
			video.Keywords = (string)entry.Element("Keywords");
			video.Summary = (string)entry.Element("Description");
			video.VideoId = (string)entry.Element("VideoId");
			video.Status = (string)entry.Element("State");
			video.WatchPage = new Uri((string)entry.Element("WatchPage"));
			return video;
		}
	}
}
