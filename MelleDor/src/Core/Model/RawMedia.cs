using System;
using System.IO;
using System.Xml.Serialization;
using Android.App;
using SQLite;
using Android.Content;
using String = System.String;
using MelleDor.Core.Helpers;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// Photo or voice note; bytes live in memory via SetData or on disk at FullFilePath, which
    /// GetData reads when nothing is in memory.
    /// </summary>
    public class RawMedia : IBusinessEntity, IBusinessEntityAccount
    {
        private string fullFilePath = String.Empty;

        public string FullFilePath
        {
            get
            {
                // In case of reading an instance from the DB, generate the full file path if not present
                if (String.IsNullOrEmpty(fullFilePath))
                {
                    // Each generated name hashes a new unique id, so a second call on a fresh
                    // instance would give a different file; caching keeps the path stable.
                    fullFilePath = GenerateFilePath();
                }

                return fullFilePath;
            }
            set { fullFilePath = value; }
        }

        [PrimaryKey, AutoIncrement, Indexed]
        public int Id { get; set; }

        [Indexed]
        public int AccountId { get; set; }
        public DateTime DateUpdated { get; set; }
        public DateTime DateAdded { get; set; }

        /// <summary>
        /// Identity is the Id alone, so two unsaved records with Id 0 compare equal.
        /// </summary>
        public bool Equals(RawMedia other)
        {
            if (other == null) return false;
            return this.Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            return -1521134295 * this.Id;
        }

        public string Caption { get; set; }
        public DateTime Date { get; set; }
        public RawMediaType MediaType { get; set; }
        public bool IsSynchronised { get; set; }

        private byte[] data;

        public void SetData(byte[] d)
        {
            if (d == null) return;
            this.data = d;
        }

        public byte[] GetData()
        {
            string bestPath = FullFilePath;
            // Bytes set in memory win over the file; with neither present this returns null.
            if (data == null && File.Exists(bestPath))
                return File.ReadAllBytes(bestPath);

            return data;
        }

        private string GenerateFilePath()
        {
            String ext;

            if (MediaType == RawMediaType.Photo)
            {
                ext = ".png";
            }
            else
            {
                // The extension only follows MediaType: any value other than Photo becomes .mp3.
                ext = ".mp3"; //Important for android as this forces it to recognise files as voice.
            }	

            string name = Guid.NewGuid().ToString();
            string fileName = MD5.GetHash(name) + ext;

            Context context = Application.Context;
            if (context == null)
                throw new NullReferenceException("Android.App.Application.Context is null");

            // Files go under the app's external files directory in a "raw" subfolder, created on
            // first use.
            string directory = Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, "raw");

            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            return Path.Combine(directory, fileName);
        }
    }
}
