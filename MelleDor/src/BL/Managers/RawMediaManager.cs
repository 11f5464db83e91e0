using System;
using System.Collections.Generic;
using System.IO;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    public static class RawMediaManager
    {
        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the property to retrieve.</param>
        /// <returns>Returns the RawMedia object corresponding to the id.</returns>
        public static RawMedia Get(Account account, int id)
        {
            return RawMediaRepository.Get(account, id);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <returns>Returns all RawMedia objects found for the given account.</returns>
        public static IList<RawMedia> GetAll(Account account)
        {
            return new List<RawMedia>(RawMediaRepository.GetAll(account));
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="item">The RawMedia object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Account account, RawMedia item)
        {
            // Both arguments are checked before any file is touched, so a null never leaves a
            // half-written file behind.
            if (account == null)
            {
                throw new ArgumentNullException ("account", "[RawMediaManager::Save] account cannot be null");
            }
            if (item == null)
            {
                throw new ArgumentNullException ("item", "[RawMediaManager::Save] Item cannot be null");

            }
            // The payload is written to FullFilePath before the row is saved, so a saved row
            // refers to a file that was already written.
            byte[] data = item.GetData ();
            if (data != null) 
            {
                using (FileStream writer = new FileStream (item.FullFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    writer.Write (data, 0, data.Length);
                    writer.Close ();
                }
            } 
            else
            {
                // With no data, only the row is saved and no file is created or changed.
                Console.WriteLine ("[LorroTia] Couldn't write RawMedia data because it's empty");
            }

            return RawMediaRepository.Save (account, item);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the object to delete.</param>
        /// <returns>The number of rows the deleted object took up.</returns>
        public static int Delete(Account account, int id)
        {
            // The record is loaded first because the file path is only known from the stored row.
            var target = Get (account, id);
            if (target != null && File.Exists(target.FullFilePath ))
            {
                // A failed file delete is ignored so that the database row is still removed.
                try
                {
                    File.Delete(target.FullFilePath);
                }
                catch (IOException) {}
            }
            return RawMediaRepository.Delete(account, id);
        }
    }
}
