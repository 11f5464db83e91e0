// Stand-in of Firebase.Messaging: the messaging service base class the app's push service derives from, the push messages it receives,
// and the phone's connection to Firebase Cloud Messaging that brings them.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;

namespace Firebase.Messaging
{
	/// <summary>Receives push messages; the app overrides OnMessageReceived and OnNewToken.</summary>
	public class FirebaseMessagingService : Android.Content.ContextWrapper
	{
		public FirebaseMessagingService() : base(null) { }

		public virtual void OnMessageReceived(RemoteMessage message) { }

		public virtual void OnNewToken(string token) { }

		/// <summary>A push arrives: a new instance of the app's service gets it on a worker thread, as Firebase delivers them.</summary>
		public static Task Deliver(Type serviceType, RemoteMessage message)
		{
			var service = (FirebaseMessagingService)Activator.CreateInstance(serviceType);
			var task = Task.Run(() => service.OnMessageReceived(message));
			Phone.TrackBackground(task);
			return task;
		}

		static volatile string cloud;
		static Type service;
		static Thread connection;

		/// <summary>
		/// The connection Google Play services keep to Firebase Cloud Messaging, played by asking the cloud (the stand-in
		/// server's GET {cloud}/fcm/{token}) every half second for the pushes kept for this install's token and delivering
		/// each to the app's service. A later call points the connection at another cloud.
		/// </summary>
		public static void Connect(Type serviceType, string cloudUrl)
		{
			service = serviceType;
			cloud = cloudUrl;
			if (connection != null) return;
			connection = new Thread(() =>
			{
				using var http = new HttpClient();
				while (true)
				{
					Thread.Sleep(500);
					try
					{
						var reply = http.Send(new HttpRequestMessage(HttpMethod.Get, cloud + "/fcm/" + Uri.EscapeDataString(Iid.FirebaseInstanceId.Instance.Token)));
						foreach (var push in JsonNode.Parse(reply.Content.ReadAsStream()).AsArray())
						{
							var message = new RemoteMessage.Builder(Iid.FirebaseInstanceId.Instance.Token).SetMessageId((string)push["id"]);
							foreach (var data in push["data"].AsObject()) message.AddData(data.Key, (string)data.Value);
							Deliver(service, message.Build());
						}
					}
					catch (Exception) { }
				}
			}) { IsBackground = true, Name = "fcm" };
			connection.Start();
		}
	}

	/// <summary>A push message: its data and, when it carries one, its notification.</summary>
	public class RemoteMessage : Java.Lang.Object
	{
		readonly Notification notification;

		RemoteMessage(Builder builder)
		{
			From = builder.to;
			MessageId = builder.messageId;
			Data = new Dictionary<string, string>(builder.data);
			notification = builder.notification;
		}

		public string From { get; }
		public string MessageId { get; }
		public IDictionary<string, string> Data { get; }

		public Notification GetNotification() => notification;

		public class Notification : Java.Lang.Object
		{
			internal Notification(string title, string body)
			{
				Title = title;
				Body = body;
			}

			public string Title { get; }
			public string Body { get; }
		}

		public class Builder : Java.Lang.Object
		{
			internal readonly string to;
			internal readonly Dictionary<string, string> data = new Dictionary<string, string>();
			internal string messageId;
			internal Notification notification;

			public Builder(string to) { this.to = to; }

			public Builder AddData(string key, string value) { data[key] = value; return this; }
			public Builder SetMessageId(string messageId) { this.messageId = messageId; return this; }

			/// <summary>The notification part, which the Firebase console or the server adds to a push.</summary>
			public Builder SetNotification(string title, string body) { notification = new Notification(title, body); return this; }

			public RemoteMessage Build() => new RemoteMessage(this);
		}
	}
}
