// Stand-in of the Twilio Video SDK bindings (TwilioVideo): connecting to a room with local tracks; the stand-in service records each connection.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;

namespace TwilioVideo
{
	/// <summary>The video service: Connect joins a room; every connection made is kept in <see cref="Connections"/>.</summary>
	public static class Video
	{
		/// <summary>Every room joined (or tried), in order.</summary>
		public static List<Room> Connections { get; } = new List<Room>();

		/// <summary>
		/// Joins the room named in the options with their access token and local tracks. The listener hears OnConnected on the
		/// UI queue, or OnConnectFailure when the token is empty.
		/// </summary>
		public static Room Connect(Context context, ConnectOptions connectOptions, Room.IListener roomListener)
		{
			if (connectOptions == null) throw new ArgumentNullException(nameof(connectOptions));
			if (roomListener == null) throw new ArgumentNullException(nameof(roomListener));
			var room = new Room(connectOptions, roomListener);
			lock (Connections) Connections.Add(room);
			Phone.Post(room.Connect);
			return room;
		}
	}

	public class TwilioException : Java.Lang.Exception
	{
		public TwilioException(int code, string message) : base(message) { Code = code; }

		public int Code { get; }
	}

	/// <summary>What a connection is made with: the access token, the room name and the local tracks to publish.</summary>
	public class ConnectOptions : Java.Lang.Object
	{
		ConnectOptions(Builder builder)
		{
			AccessToken = builder.accessToken;
			RoomName = builder.roomName;
			AudioTracks = builder.audioTracks.ToList();
			VideoTracks = builder.videoTracks.ToList();
		}

		public string AccessToken { get; }
		public string RoomName { get; }
		public IList<LocalAudioTrack> AudioTracks { get; }
		public IList<LocalVideoTrack> VideoTracks { get; }

		public class Builder : Java.Lang.Object
		{
			internal readonly string accessToken;
			internal string roomName;
			internal IList<LocalAudioTrack> audioTracks = new List<LocalAudioTrack>();
			internal IList<LocalVideoTrack> videoTracks = new List<LocalVideoTrack>();

			public Builder(string accessToken) { this.accessToken = accessToken; }

			public Builder RoomName(string roomName) { this.roomName = roomName; return this; }
			public Builder AudioTracks(IList<LocalAudioTrack> tracks) { audioTracks = tracks ?? new List<LocalAudioTrack>(); return this; }
			public Builder VideoTracks(IList<LocalVideoTrack> tracks) { videoTracks = tracks ?? new List<LocalVideoTrack>(); return this; }
			public ConnectOptions Build() => new ConnectOptions(this);
		}
	}

	public enum RoomState { Connecting, Connected, Reconnecting, Disconnected }

	/// <summary>A room joined through <see cref="Video.Connect"/>: its name, the token it was joined with and what was published.</summary>
	public class Room : Java.Lang.Object
	{
		readonly IListener listener;

		internal Room(ConnectOptions options, IListener listener)
		{
			this.listener = listener;
			Name = options.RoomName ?? "";
			AccessToken = options.AccessToken;
			Sid = "RM" + Guid.NewGuid().ToString("N");
			LocalParticipant = new LocalParticipant(options.AudioTracks, options.VideoTracks);
		}

		public string Name { get; }
		public string Sid { get; }
		public string AccessToken { get; }
		public RoomState State { get; private set; } = RoomState.Connecting;
		public LocalParticipant LocalParticipant { get; }

		internal void Connect()
		{
			if (State != RoomState.Connecting) return;
			if (string.IsNullOrWhiteSpace(AccessToken))
			{
				State = RoomState.Disconnected;
				listener.OnConnectFailure(this, new TwilioException(20101, "Invalid Access Token"));
				return;
			}
			State = RoomState.Connected;
			Log.Info("TwilioVideo", "connected to room " + Name);
			listener.OnConnected(this);
		}

		/// <summary>Hangs up; the listener hears OnDisconnected on the UI queue.</summary>
		public void Disconnect()
		{
			if (State == RoomState.Disconnected) return;
			State = RoomState.Disconnected;
			Phone.Post(() => listener.OnDisconnected(this, null));
		}

		public interface IListener : Android.Runtime.IJavaObject
		{
			void OnConnected(Room room);
			void OnConnectFailure(Room room, TwilioException twilioException);
			void OnDisconnected(Room room, TwilioException twilioException);
		}
	}

	/// <summary>This phone in the room, with the tracks it published.</summary>
	public class LocalParticipant : Java.Lang.Object
	{
		internal LocalParticipant(IList<LocalAudioTrack> audioTracks, IList<LocalVideoTrack> videoTracks)
		{
			LocalAudioTracks = audioTracks;
			LocalVideoTracks = videoTracks;
		}

		public IList<LocalAudioTrack> LocalAudioTracks { get; }
		public IList<LocalVideoTrack> LocalVideoTracks { get; }
	}

	/// <summary>Video from a capturer: the track initialises the capturer and starts capture until it is released.</summary>
	public class LocalVideoTrack : Java.Lang.Object, Tvi.Webrtc.ICapturerObserver
	{
		readonly List<VideoView> sinks = new List<VideoView>();

		LocalVideoTrack(bool enabled, IVideoCapturer capturer, string name)
		{
			IsEnabled = enabled;
			VideoCapturer = capturer;
			Name = name ?? Guid.NewGuid().ToString("N");
		}

		public static LocalVideoTrack Create(Context context, bool enabled, IVideoCapturer videoCapturer) => Create(context, enabled, videoCapturer, null);

		public static LocalVideoTrack Create(Context context, bool enabled, IVideoCapturer videoCapturer, string name)
		{
			if (videoCapturer == null) throw new ArgumentNullException(nameof(videoCapturer));
			var track = new LocalVideoTrack(enabled, videoCapturer, name);
			videoCapturer.Initialize(new Tvi.Webrtc.SurfaceTextureHelper("CaptureThread"), context, track);
			videoCapturer.StartCapture(640, 480, 30);
			return track;
		}

		public string Name { get; }
		public bool IsEnabled { get; private set; }
		public bool IsCapturing { get; private set; }
		public bool IsReleased { get; private set; }
		public IVideoCapturer VideoCapturer { get; }
		public IReadOnlyList<VideoView> Sinks => sinks;

		public void Enable(bool enabled) => IsEnabled = enabled;

		public void AddSink(VideoView videoView)
		{
			if (!sinks.Contains(videoView)) sinks.Add(videoView);
			videoView.Track = this;
		}

		public void RemoveSink(VideoView videoView)
		{
			sinks.Remove(videoView);
			if (videoView.Track == this) videoView.Track = null;
		}

		/// <summary>Stops capture and detaches the views.</summary>
		public void Release()
		{
			if (IsReleased) return;
			IsReleased = true;
			VideoCapturer.StopCapture();
			foreach (var view in sinks.ToList()) RemoveSink(view);
		}

		public void OnCapturerStarted(bool success) => IsCapturing = success;
		public void OnCapturerStopped() => IsCapturing = false;
	}

	/// <summary>Sound from the microphone.</summary>
	public class LocalAudioTrack : Java.Lang.Object
	{
		LocalAudioTrack(bool enabled, string name)
		{
			IsEnabled = enabled;
			Name = name ?? Guid.NewGuid().ToString("N");
		}

		public static LocalAudioTrack Create(Context context, bool enabled) => Create(context, enabled, null);
		public static LocalAudioTrack Create(Context context, bool enabled, string name) => new LocalAudioTrack(enabled, name);

		public string Name { get; }
		public bool IsEnabled { get; private set; }
		public bool IsReleased { get; private set; }

		public void Enable(bool enabled) => IsEnabled = enabled;
		public void Release() => IsReleased = true;
	}

	/// <summary>A view that shows a video track.</summary>
	public class VideoView : Android.Views.View
	{
		public VideoView(Context context) : base(context) { }
		public VideoView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		public bool Mirror { get; set; }

		/// <summary>The track shown, or null.</summary>
		public LocalVideoTrack Track { get; internal set; }
	}
}
