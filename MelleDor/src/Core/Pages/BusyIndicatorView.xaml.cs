/*
 * Animates a progress bar while the inner indicator is visible. Visibility change events start a
 * background fill loop or schedule a delayed reset, and one shared cancellation source ties each
 * show to the next hide so only the newest period updates the bar.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleDor.Core.Pages
{
	public partial class BusyIndicatorView : StackLayout
	{
		public static readonly Color AccentColor = (Color.FromHex(AppConfig.Current.AccentColor.ToHex()));
		
		/// <summary>
		/// True while a fill is running, so repeated visible notifications do not restart it.
		/// </summary>
		private bool lastState;
		private CancellationTokenSource token;

		public BusyIndicatorView()
		{
			InitializeComponent();

			lastState = false;

			progressIndicator.PropertyChanged += BusyIndicatorView_PropertyChanged;
		}

		~BusyIndicatorView()
		{
			progressIndicator.PropertyChanged -= BusyIndicatorView_PropertyChanged;
		}

		void BusyIndicatorView_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(IsVisible))
				return;

			if (progressIndicator.IsVisible) {
				if (lastState)
					return;

				Device.InvokeOnMainThreadAsync(() => {
					progressIndicator.Progress = 0;
				});
				// After a hide, token holds the pending reset's source, so showing again also
				// cancels that reset.
				token?.Cancel();
				token = new CancellationTokenSource();
				var cancellation = token.Token;
				var left = 0d;
				Console.WriteLine($"starting busy task");
				new Task(async () => {
					// Steps of 0.01 every 50 ms fill the bar in about five seconds, then the loop
					// stops.
					for (var i = left; i <= 1; i += 0.01) {
						if (cancellation.IsCancellationRequested)
							break;

						Device.InvokeOnMainThreadAsync(() => {
							progressIndicator.Progress = i;
						});
						await Task.Delay(50);
					}
				}, token.Token, TaskCreationOptions.LongRunning).Start();

				lastState = true;
			} else {
				var oldToken = token;
				// Stored in the shared field so that a later show can cancel this reset.
				var hideToken = token = new CancellationTokenSource();
				new Task(async () => {
					await Task.Delay(400);
					// The fill loop keeps running through the 400 ms pause and is cancelled then,
					// also when the indicator was shown again; only a new busy period skips the reset.
					oldToken?.Cancel();
					if (hideToken.IsCancellationRequested)
						return;
					Device.InvokeOnMainThreadAsync(() => {
						progressIndicator.Progress = 0;
					});
				}, token.Token, TaskCreationOptions.LongRunning).Start();

				lastState = false;
			}
		}
	}
}
