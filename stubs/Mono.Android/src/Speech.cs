// Stand-in of the Android host: the Android.Speech.Tts text-to-speech engine (speaks into a list that tests and the host read).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Speech.Tts
{
	public enum OperationResult { Error = -1, Success = 0, Stopped = -2 }

	public enum LanguageAvailableResult { MissingData = -1, NotSupported = -2, Available = 0, CountryAvailable = 1, CountryVarAvailable = 2 }

	public enum QueueMode { Flush = 0, Add = 1 }

	public enum TextToSpeechError { Synthesis = -3, Service = -4, Output = -5, Network = -6, NetworkTimeout = -7, InvalidRequest = -8 }

	/// <summary>
	/// The phone's speech engine. It binds on the UI queue (then OnInit(Success)); each utterance starts and is done on the
	/// UI queue in order, unless a flush or Stop drops it first. What it speaks is kept in <see cref="Spoken"/>.
	/// </summary>
	public class TextToSpeech : Java.Lang.Object
	{
		/// <summary>The languages the engine has voices for.</summary>
		static readonly CultureInfo[] voices = { new CultureInfo("nl"), new CultureInfo("en"), new CultureInfo("de"), new CultureInfo("fr") };

		/// <summary>Every utterance the engine spoke, in order.</summary>
		public static List<Utterance> Spoken { get; } = new List<Utterance>();

		readonly Queue<Utterance> pending = new Queue<Utterance>();
		UtteranceProgressListener listener;
		bool bound, shutDown;
		Java.Util.Locale language = Java.Util.Locale.Default;
		float rate = 1.0f;

		public TextToSpeech(Context context, IOnInitListener listener) : this(context, listener, null) { }

		public TextToSpeech(Context context, IOnInitListener listener, string engine)
		{
			Phone.Post(() =>
			{
				bound = !shutDown;
				listener?.OnInit(bound ? OperationResult.Success : OperationResult.Error);
			});
		}

		public bool IsSpeaking
		{
			get { lock (pending) return pending.Count > 0; }
		}

		public LanguageAvailableResult IsLanguageAvailable(Java.Util.Locale locale)
		{
			var voice = locale == null ? null : voices.FirstOrDefault(v => string.Equals(v.TwoLetterISOLanguageName, locale.Language, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(v.ThreeLetterISOLanguageName, locale.Language, StringComparison.OrdinalIgnoreCase));
			if (voice == null) return LanguageAvailableResult.NotSupported;
			return string.IsNullOrEmpty(locale.Country) ? LanguageAvailableResult.Available : LanguageAvailableResult.CountryAvailable;
		}

		/// <summary>Takes the language when the engine has a voice for it; otherwise keeps the current one.</summary>
		public LanguageAvailableResult SetLanguage(Java.Util.Locale locale)
		{
			var result = IsLanguageAvailable(locale);
			if (result >= LanguageAvailableResult.Available) language = locale;
			return result;
		}

		public OperationResult SetSpeechRate(float speechRate)
		{
			if (speechRate <= 0) return OperationResult.Error;
			rate = speechRate;
			return OperationResult.Success;
		}

		public OperationResult SetOnUtteranceProgressListener(UtteranceProgressListener listener)
		{
			this.listener = listener;
			return OperationResult.Success;
		}

		public OperationResult Speak(Java.Lang.ICharSequence text, QueueMode queueMode, Android.OS.Bundle @params, string utteranceId) =>
			Enqueue(text?.ToString(), queueMode, utteranceId);

		public OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params) =>
			Enqueue(text, queueMode, @params != null && @params.TryGetValue(Engine.KeyParamUtteranceId, out var id) ? id : null);

		/// <summary>Drops what is being spoken and what is queued.</summary>
		public OperationResult Stop()
		{
			if (shutDown) return OperationResult.Error;
			Drop();
			return OperationResult.Success;
		}

		public void Shutdown()
		{
			Drop();
			shutDown = true;
			bound = false;
		}

		OperationResult Enqueue(string text, QueueMode queueMode, string utteranceId)
		{
			if (!bound || text == null) return OperationResult.Error;
			if (queueMode == QueueMode.Flush) Drop();
			var utterance = new Utterance(text, language.Language + (string.IsNullOrEmpty(language.Country) ? "" : "-" + language.Country), rate, utteranceId);
			lock (pending) pending.Enqueue(utterance);
			Phone.Post(() => Say(utterance));
			return OperationResult.Success;
		}

		void Say(Utterance utterance)
		{
			lock (pending)
			{
				if (pending.Count == 0 || pending.Peek() != utterance) return;
			}
			lock (Spoken) Spoken.Add(utterance);
			listener?.OnStart(utterance.UtteranceId);
			listener?.OnBeginSynthesis(utterance.UtteranceId, 24000, Media.Encoding.Pcm16bit, 1);
			lock (pending) pending.Dequeue();
			listener?.OnDone(utterance.UtteranceId);
		}

		void Drop()
		{
			List<Utterance> dropped;
			lock (pending)
			{
				dropped = pending.ToList();
				pending.Clear();
			}
			foreach (var u in dropped) listener?.OnStop(u.UtteranceId, false);
		}

		public interface IOnInitListener : Runtime.IJavaObject
		{
			void OnInit(OperationResult status);
		}

		public static class Engine
		{
			public const string KeyParamUtteranceId = "utteranceId";
		}

		/// <summary>One spoken text with the language ("nl", "en-GB" ...) and rate it was spoken in.</summary>
		public sealed record Utterance(string Text, string Language, float Rate, string UtteranceId);
	}

	/// <summary>Told when an utterance starts, is done, is stopped or fails.</summary>
	public abstract class UtteranceProgressListener : Java.Lang.Object
	{
		public abstract void OnStart(string utteranceId);
		public abstract void OnDone(string utteranceId);

		public abstract void OnError(string utteranceId);

		public virtual void OnError(string utteranceId, TextToSpeechError errorCode) => OnError(utteranceId);
		public virtual void OnStop(string utteranceId, bool interrupted) { }
		public virtual void OnBeginSynthesis(string utteranceId, int sampleRateInHz, Media.Encoding audioFormat, int channelCount) { }
	}
}

namespace Android.Media
{
	public enum Encoding { Default = 1, Pcm16bit = 2, Pcm8bit = 3, PcmFloat = 4 }
}
