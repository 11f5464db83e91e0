/*
 * Runs one appointment's video call with the Twilio Video SDK. OnCreate looks up the appointment,
 * builds the front-camera and microphone tracks, shows the camera in the video view and connects
 * to the room. The room listener callbacks then change the status line. Disconnecting and
 * releasing happen only in OnDestroy, so hanging up just finishes the screen.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using LorroTiaLocalization;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Helpers;
using TwilioVideo;

namespace MelleDor
{
    /// <summary>
    /// The video call of an appointment (extra "id"): it joins the appointment's room with its access token,
    /// showing the front camera, until the user hangs up or closes the screen.
    /// </summary>
    [Activity(Label = "Appointment VideoCalling", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon")]
    [Menu(MenuVisible = false)]
    public class VideoCallActivity : BaseActivity, Room.IListener
    {
        /// <summary>
        /// Set by Video.Connect and cleared when the room reports it is disconnected, so OnDestroy
        /// only disconnects a room that has not already gone.
        /// </summary>
        Room room;
        /// <summary>
        /// Both tracks stay null when the appointment or its access token is missing, which the
        /// null checks in OnDestroy allow for.
        /// </summary>
        LocalVideoTrack videoTrack;
        LocalAudioTrack audioTrack;
        TextView status;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.video_call);
            status = FindViewById<TextView>(Resource.Id.video_status);
            var hangUp = FindViewById<Button>(Resource.Id.video_hangup);
            hangUp.Text = TranslationManager.Translate("Button cancel");
            hangUp.Click += (sender, e) => HangUp();

            // Without an "id" extra the lookup is made with -1.
            var appointment = AppointmentManager.Get(GetAccount(), Intent.GetIntExtra("id", -1));
            // A missing appointment or an empty token stops here with the error text, before any
            // camera or microphone is opened.
            if (appointment == null || string.IsNullOrEmpty(appointment.TwilioAccessToken))
            {
                status.Text = TranslationManager.Translate("Unknown error description");
                return;
            }
            status.Text = TranslationManager.Translate("Loading");
            var capturer = new CameraCapturerCompat(this, CameraCapturerCompat.Source.FrontCamera);
            videoTrack = LocalVideoTrack.Create(this, true, capturer);
            videoTrack.AddSink(FindViewById<VideoView>(Resource.Id.video_view));
            audioTrack = LocalAudioTrack.Create(this, true);
            // The tracks must exist before this point, because the connect options carry them into
            // the room.
            var options = new ConnectOptions.Builder(appointment.TwilioAccessToken)
                .RoomName(appointment.TwilioRoom)
                .AudioTracks(new List<LocalAudioTrack> { audioTrack })
                .VideoTracks(new List<LocalVideoTrack> { videoTrack })
                .Build();
            room = Video.Connect(this, options, this);
        }

        void HangUp()
        {
            Finish();
        }

        /// <summary>Closing the screen (hang-up or back) ends the call.</summary>
        protected override void OnDestroy()
        {
            // The room is left before the tracks it sends are released.
            room?.Disconnect();
            videoTrack?.Release();
            audioTrack?.Release();
            base.OnDestroy();
        }

        public void OnConnected(Room room)
        {
            RunOnMyUIThread(() => status.Text = TranslationManager.Translate("Appointment VideoCalling") + ": " + room.Name);
        }

        public void OnConnectFailure(Room room, TwilioException twilioException)
        {
            RunOnMyUIThread(() => status.Text = TranslationManager.Translate("Unknown error description"));
        }

        public void OnDisconnected(Room room, TwilioException twilioException)
        {
            // The parameter has the same name as the field, so this.room is needed to clear the
            // field.
            this.room = null;
        }
    }
}
