/*
 * A news message kept in SQLite per account and built from a server JSON object. Its link is the
 * first web address in its text. Equality and hash use only title, text and date, so a stored copy
 * and a freshly read copy of the same message match even when their ids differ.
 */
using System;
using System.Json;
using System.Linq;
using System.Xml.Serialization;
using SQLite;
using MelleDor.Core.Helpers;
using MelleDor.Core.Interfaces;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// News item from the server; equality is by content, not by Id.
    /// </summary>
    public class NewsItem3 :  ITweetItem, IBusinessEntity, IBusinessEntityAccount
    {
        [PrimaryKey, AutoIncrement, Indexed]
        public int Id { get; set; }

        public DateTime DateUpdated { get; set; }

        public DateTime DateAdded { get; set; }

        [Indexed]
        public int AccountId { get; set; }

        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }

        public Uri GetUrl()
        {
            var links = UrlHelper.GetLinks(Text);
            if (links != null && links.Count > 0)
            {
                // Uses the first link found in the text.
                return new Uri(links[0]);
            }

            return null;
        }

        public NewsItem3()
        {
        }

        public NewsItem3(JsonObject obj)
        {
            // A missing "id" or "text", a value of the wrong type or an unparsable date is caught
            // and printed, and the item keeps the fields set before the failure.
            try
            {
                Id = (int)obj["id"];
                Text = (string)obj["text"];

                if (obj.ContainsKey("title"))
                {
                    Title = (string)obj["title"];
                }

                if (obj.ContainsKey("date"))
                {
                    Date = DateTime.Parse((string)obj["date"]);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[EXCEPTION] Creating NewsItem from JSON: " + e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash starts from 23 × 5 = 115, XORs in the title hash, multiplies by 23,
                // XORs the text hash, multiplies by 23 and XORs the date hash; unchecked lets the
                // products wrap on overflow.
                const int hashingBase = 5;
                const int hashingMultiplier = 23;

                // Hash of Title, Text and Date only; Id and AccountId are ignored.
                return (((((hashingMultiplier * hashingBase) ^ (this.Title == null ? 0 : this.Title.GetHashCode()))
                    * hashingMultiplier) ^ (this.Text == null ? 0 : this.Text.GetHashCode()))
                    * hashingMultiplier) ^ this.Date.GetHashCode();
            }
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            // Two items count as equal when their title, text and date match.
            return obj is NewsItem3 other && other.Title == this.Title && other.Text == this.Text && other.Date == this.Date;
        }
    }
}
