/*
 * Runs the YouTube node through the stub host against the local upload server. The static
 * constructor starts that server on port 18080, with the temp folder as its store. It makes the
 * server the default proxy for HttpClient and writes a 40000-byte random clip into the folder.
 * Upload sets the pins, bangs Send and evaluates frames until one of three things happens:
 * Finished Uploading, a logged error, or 400 frames.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using VVVV.Hosting;
using VVVV.Nodes;
using VVVV.PluginInterfaces.V2;
using Xunit;
using YouTube;

public class NetworkYouTubeTests
{
	static string FFolder = Path.Combine(Path.GetTempPath(), "youtube-uploads");
	static byte[] FVideo = new byte[40000];

	static NetworkYouTubeTests()
	{
		UploadServer.Start("http://+:18080/", FFolder);
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:18080");
		// Seed 1 gives the same clip bytes on every run.
		new Random(1).NextBytes(FVideo);
		File.WriteAllBytes(Path.Combine(FFolder, "clip.mp4"), FVideo);
	}

	static PluginHost Upload(string password)
	{
		PluginHost host = new PluginHost(new NetworkYouTubeNode());
		host.Set("Link to Video", Path.Combine(FFolder, "clip.mp4"));
		host.Set("Video Title", "My clip");
		host.Set("Video Keywords", "cats");
		host.Set("Password", password);
		host.Set("Send", "true");
		for (int frame = 0; frame < 400 && !(bool)host.Get("Finished Uploading") && !host.ErrorLogged; frame++)
		{
			host.Evaluate();
			Thread.Sleep(25);
		}
		return host;
	}

	[Fact]
	public void VideoCategoryOffersTheYouTubeCategories()
	{
		PluginHost host = new PluginHost(new NetworkYouTubeNode());
		Assert.Equal(17, EnumManager.Entries["YouTubeTags"].Length);
		Assert.Equal("Tech", ((EnumEntry)host.Get("Video Category")).Name);
	}

	[Fact]
	public void SendUploadsTheVideoAndOutputsItsInformation()
	{
		PluginHost host = Upload("secret");
		string url = (string)host.Get("YouTube URL");
		// For a URL ending in watch?v=abc, the text after "v=" is abc, which is the id the server
		// also used as the stored file's name.
		string id = url.Substring(url.IndexOf("v=") + 2);
		Assert.True((bool)host.Get("Finished Uploading"));
		Assert.Equal(100, host.Get("Progress"));
		Assert.Equal("http://www.youtube.com/watch?v=" + id, url);
		Assert.Equal("Title: My clip\nVideo ID: " + id + "\nKeywords: cats\nSummary: VVVV", host.Get("VideoInformation Response"));
		// The stored file matches the clip only if every chunk was written at its Content-Range
		// offset.
		Assert.Equal(FVideo, File.ReadAllBytes(Path.Combine(FFolder, id)));
	}

	[Fact]
	public void AnEmptyPasswordIsRefused()
	{
		// With an empty password, the server gets a user name ending in a colon and answers 401,
		// so the upload fails.
		PluginHost host = Upload("");
		Assert.True(host.ErrorLogged);
		Assert.False((bool)host.Get("Finished Uploading"));
	}
}
