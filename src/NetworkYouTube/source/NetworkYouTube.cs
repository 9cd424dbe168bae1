/*
 * Uploads a local video file to YouTube when the Send bang fires, using the GData resumable
 * uploader. Evaluate builds the uploader on the first send from the credential pins, then starts
 * an asynchronous insert unless an upload is still running. The uploader raises progress and
 * completion events from a background thread; these write the progress pin and log status. On
 * success the response stream is parsed into a video that fills the information, URL and finished
 * pins. The isUploading flag is set before the insert and cleared in OnDone, so sends made during
 * an upload are ignored, and a UserState object travels with each upload to hold its position and
 * retry count.
 */
#region usings
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.ComponentModel;
using Google.GData.Client;
using Google.YouTube;
using Google.GData.Client.ResumableUpload;
using VVVV.PluginInterfaces.V2;
using VVVV.PluginInterfaces.V1;
using VVVV.Core.Logging;
#endregion usings

namespace VVVV.Nodes
{
	[PluginInfo(Name = "YouTube",
						  Category = "Network",
						  Help = "Uploads videos to YouTube Channel",
						  Author = "cylevio",
						  Tags = "")]
	public class NetworkYouTubeNode : IPluginEvaluate
	{
        /// <summary>
        /// Passed to the ResumableUploader constructor in InitYouTube as its chunk size.
        /// </summary>
        private const int ChunkSize = 25;
        #region fields & pins
		//pin declaration
        [Input("Video Title", DefaultString = "VVVV", IsSingle = true)]
        private ISpread<string> FVideoTitle;

        [Input("Video Description", DefaultString = "VVVV", IsSingle = true)]
        private ISpread<string> FVideoDescription;

        [Input("Video Keywords", DefaultString = "vvvv, fun", IsSingle = true)]
        private ISpread<string> FVideoKeywords;

        /// <summary>
        /// Uses the YouTubeTags enum the constructor registers; the selected entry's name becomes
        /// the media category term on the uploaded video.
        /// </summary>
        [Input("Video Category", EnumName = "YouTubeTags")]
        private IDiffSpread<EnumEntry> FVideoTags;

        [Input("Video Private", IsSingle = true)]
        private ISpread<bool> FVideoPrivate;

        [Input("UserName", DefaultString = "mail@host.example", IsSingle = true)]
        private ISpread<string> FUserName;

        [Input("Password", DefaultString = "mypassword", IsSingle = true)]
        private ISpread<string> FPassword;

        [Input("Link to Video", DefaultString = "video.mp4", IsSingle = true)]
        private ISpread<string> FVideoLink;

        /// <summary>
        /// Evaluate also checks IsChanged, so only the frame where this bang turns true can start
        /// an upload.
        /// </summary>
        [Input("Send", IsBang = true, IsSingle = true)]
        private IDiffSpread<bool> FPinInDoSend;


        /// <summary>
        /// The application name and developer key feed both the authenticator and the request
        /// settings used later to parse the upload response.
        /// </summary>
        [Input("Application Name", DefaultString = "vvvvv", IsSingle = true, Visibility = PinVisibility.Hidden)]
        private ISpread<string> FApplicationName;

        [Input("Developer Key", DefaultString = "YOUR_DEVELOPER_KEY", IsSingle = true, Visibility = PinVisibility.Hidden)]
        private ISpread<string> FDevKey;
        

        [Output("Progress")]
        private ISpread<int> FRequestProgress;

        [Output("VideoInformation Response")]
        private ISpread<string> FVideoInformationResponse;

        [Output("YouTube URL")]
        private ISpread<string> FResponse;

        /// <summary>
        /// Set false when an upload starts and on every progress event; only ParseAndFinish sets it
        /// true, after a successful response.
        /// </summary>
        [Output("Finished Uploading")]
        private ISpread<bool> FFinishedUploading;

        [Import()]
		private ILogger FLogger;
		#endregion fields & pins

        /// <summary>
        /// Created once, on the first send, and reused by later sends, so credential or key pin
        /// changes after that first send do not reach the uploader.
        /// </summary>
        ResumableUploader youtube_uploader;
        Authenticator youtube_authenticator;
        GDataCredentials youtube_credentials;

        /// <summary>
        /// True from the moment InsertAsync is called until OnDone runs.
        /// </summary>
        bool isUploading = false;
		//constructor
		[ImportingConstructor()]
		public NetworkYouTubeNode()
		{
			string[] categories = new string[] { "Film", "Autos", "Music", "Animals", "Sports", "Shortmov", "Travel", "Games", "Videoblog", "People", "Comedy", "Entertainment", "News", "Howto", "Education", "Tech", "Nonprofit" };
            // Registers the category list under the enum name used by the Video Category pin, with
            // "Tech" as the default entry.
            EnumManager.UpdateEnum("YouTubeTags", "Tech", categories);
		}

		//called when data for any output pin is requested
		public void Evaluate(int SpreadMax)
		{
            // Requires both a change and a true value, so holding the pin at true does not start
            // repeated uploads.
            if (FPinInDoSend.IsChanged && FPinInDoSend[0])
            {
                // Construction is attempted again on each send for as long as the uploader is
                // still null.
                if (youtube_uploader == null)
                {  
                    InitYouTube();
                }

                // A send that arrives while an upload is running is dropped, not queued.
                if (!isUploading)
                {
                    UploadVideoToYouTube();
                }
            }
		}

        void InitYouTube()
        {
            try
            {
                youtube_credentials = new GDataCredentials(FUserName[0], FPassword[0]);

                youtube_authenticator = new ClientLoginAuthenticator(
                FApplicationName[0], ServiceNames.YouTube, youtube_credentials);
                youtube_authenticator.DeveloperKey = FDevKey[0];
                youtube_uploader = new ResumableUploader(NetworkYouTubeNode.ChunkSize);
                // The handlers are attached here only, which is enough because the uploader is
                // built once.
                youtube_uploader.AsyncOperationCompleted += OnDone;
                youtube_uploader.AsyncOperationProgress += OnProgress;
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, so Evaluate goes on to the upload
                // check.
                FLogger.Log(LogType.Error, "Error Authenticating: " + ex.Message);
            }
        }

        void UploadVideoToYouTube()
        {
            //Create YouTube Video Object
            Google.YouTube.Video NewVideo = new Google.YouTube.Video();

            //Set Title
            NewVideo.Title = FVideoTitle[0];

            //Set Description
            NewVideo.Description = FVideoDescription[0];

            //Set Keywords
            NewVideo.Keywords = FVideoKeywords[0];

            //Set Tags
            NewVideo.Tags.Add(new Google.GData.Extensions.MediaRss.MediaCategory(FVideoTags[0].Name , "http://gdata.youtube.com/schemas/2007/categories.cat"));

            //Set Privacy
            NewVideo.Private = FVideoPrivate[0];

            //Get Content Type
            string fileContentType = MediaFileSource.GetContentTypeForFileName(FVideoLink[0]);

            //Set Video Link
            NewVideo.MediaSource = new MediaFileSource(FVideoLink[0], fileContentType);

            // Add link for a resumable upload
            AtomLink link = new AtomLink("http://uploads.gdata.youtube.com/resumable/feeds/api/users/default/uploads");
            // Tags the link with the uploader's create-media relation so the uploader can tell
            // which link on the entry starts the resumable upload.
            link.Rel = ResumableUploader.CreateMediaRelation;
            NewVideo.YouTubeEntry.Links.Add(link);

            // Setup a UserState to track the upload
            UserState userState = new UserState();
            // Starts at zero; OnProgress shows retry text only once the counter goes above 1.
            userState.retryCounter = 0;

            FLogger.Log(LogType.Debug, "Starting Upload of Video" + FVideoLink[0]);
            FLogger.Log(LogType.Debug, "ContentType: " + fileContentType);
            FLogger.Log(LogType.Debug, "Tags: " + FVideoTags[0].Name);

            //Start uploading the video
            isUploading = true;
            // Clears the output from any earlier upload, so a later true means this upload has
            // finished.
            FFinishedUploading[0] = false;

            youtube_uploader.InsertAsync(youtube_authenticator,
            NewVideo.YouTubeEntry, userState);
        }

        // This event is invoked from the background thread for changes in the upload
        void OnProgress(object sender, AsyncOperationProgressEventArgs e)
        {
            // The as-cast yields null if the event carries a state object of another type; that
            // case skips the status text but still updates progress.
            UserState userState = e.UserState as UserState;

            //if uploading done, than set to false to make pin state bang
            FFinishedUploading[0] = false;

            if (userState != null)
            {
                // formulate a status information string
                string status;
                // For example, retryCounter 3 at 40 percent gives "Retrying (2), uploading: 40%
                // done".
                if (userState.retryCounter > 1)
                {
                    status = "Retrying (" + (userState.retryCounter - 1) + "), uploading: " + e.ProgressPercentage + "% done";
                }
                else
                {
                    status = "Uploading: " + e.ProgressPercentage + "% done";
                }
                // save progress information
                userState.currentPosition = e.Position;
                userState.resumeUri = e.Uri;
                userState.httpVerb = e.HttpVerb;
                // And log it
                FLogger.Log(LogType.Debug, "Status: " + status);
            }
            // Written outside the null check, so the progress pin tracks every event.
            FRequestProgress[0] = e.ProgressPercentage;
        }

        // This event is invoked from the background thread for completion of the upload.
        void OnDone(object sender, AsyncOperationCompletedEventArgs e)
        {
            if (e != null)
            {
                UserState userState = e.UserState as UserState;

                FLogger.Log(LogType.Message, "Upload completed for: " + userState.resumeUri);

                if (userState != null)
                {

                    // A cancelled upload resets the retry count and leaves every output pin
                    // unchanged.
                    if (e.Cancelled)
                    {
                        FLogger.Log(LogType.Message, "Upload was cancelled!");
                        userState.retryCounter = 0;
                    }
                    else if (e.Error != null)
                    {
                        // On error the message is kept on the state; the finished pin stays false
                        // and the URL pin keeps its previous value.
                        userState.errorText = e.Error.Message;
                        FLogger.Log(LogType.Error, "An error occured with the upload:" + e.Error.Message);
                    }
                    else
                    {
                        // Only the path with no cancellation and no error parses the response and
                        // sets the output pins.
                        ParseAndFinish(userState, e.ResponseStream);
                    }
                }
            }
            // Cleared whatever the outcome, so the next send starts a fresh upload.
            isUploading = false;
        }

        // This method parses a stream into a Google.YouTube.Video object and outputs its information
        void ParseAndFinish(UserState u, Stream s)
        {
            // Setup a valid request, you only need to set the DeveloperKey and application name
            YouTubeRequestSettings settings = new YouTubeRequestSettings(FApplicationName[0], FDevKey[0]);
            // now grab the video object
            YouTubeRequest request = new YouTubeRequest(settings);
            // And parse from the stream
            Google.YouTube.Video v = request.ParseVideo(s);
            
            // Reset first because the lines below append, which would otherwise add to the text
            // from the last upload.
            FVideoInformationResponse[0] = "";

            FVideoInformationResponse[0] += "Title: " + v.Title;
            FVideoInformationResponse[0] += "\n";
            FVideoInformationResponse[0] += "Video ID: " + v.VideoId;
            FVideoInformationResponse[0] += "\n";
            FVideoInformationResponse[0] += "Keywords: " + v.Keywords;
            FVideoInformationResponse[0] += "\n";
            FVideoInformationResponse[0] += "Summary: " + v.Summary;

            // Gives the absolute URL of the uploaded video's watch page.
            FResponse[0] = v.WatchPage.AbsoluteUri;
            // Set last, after the information and URL pins are filled, so a true value comes with
            // the new video's data.
            FFinishedUploading[0] = true;

            FLogger.Log(LogType.Message, "Video ID" + v.VideoId);
            FLogger.Log(LogType.Message, "Status: " + v.Status);
        }
	}

    /// <summary>
    /// Per-upload record handed to InsertAsync and returned in each progress and completion event;
    /// OnProgress fills the position, verb and URI, and OnDone writes the error text.
    /// </summary>
    class UserState
    {
        public long currentPosition;
        public string httpVerb;
        public Uri resumeUri;
        public int retryCounter;
        public string errorText;
    }
}
