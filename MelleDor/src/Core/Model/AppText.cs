/*
 * Stores a coded text item read from JSON as a SQLite row, with value equality over Timestamp,
 * Code and Text.
 */
using MelleDor.BL.Contracts;
using SQLite;
using System;
using System.Json;
using System.Linq;

namespace MelleDor.Core.Model
{
	public class AppText: IBusinessEntity
	{
		[PrimaryKey, AutoIncrement, Indexed]
		public int Id { get; set; }
		public string Code { get; set; }
		public string Text { get; set; }
		public int Timestamp { get; set; }

		public AppText()
		{
		}

		public AppText(JsonObject obj)
		{

			try
			{

				if (obj.ContainsKey("identifier"))
				{
					Code = (string)obj["identifier"];
				}

				if (obj.ContainsKey("text"))
				{
					Text = (string)obj["text"];
				}

				DateTime dateAdded;

				// A missing or unparseable date leaves Timestamp at 0 without an exception; a
				// parsed date becomes its ToUnixTimestamp value cast to int.
				if (obj.ContainsKey("date") && (DateTime.TryParse((string)obj["date"], out dateAdded)))
				{
					Timestamp = (int)dateAdded.ToUnixTimestamp();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("[EXCEPTION] Creating AppText from JSON " + e.Message + (obj.ContainsKey("date") ? (string)obj["date"] : ""));
				Console.WriteLine(e.StackTrace);
			}
		}

		public override int GetHashCode()
		{
			// Nulls hash as empty strings, matching Equals, so texts equal under Equals share a
			// hash code.
			return unchecked(((17 * 23) ^ Timestamp.GetHashCode()) * 23 ^ (Code ?? "").GetHashCode()) * 23 ^ (Text ?? "").GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (!(obj is AppText))
			{
				return false;
			}

			var other = (AppText)obj;
			return other.Timestamp == Timestamp && (other.Code ?? "") == (Code ?? "") && (other.Text ?? "") == (Text ?? "");
		}
    }
}
