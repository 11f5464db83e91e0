/*
 * Stores locally created programs in the database and uploads them to the server. Get, GetAll,
 * Save and Delete pass straight to the repository, with GetAll copying the result into a new list.
 * An upload records the returned server id, downloads the server copy through ProgramManager, and
 * removes the local record once that download succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    public static class UnsynchronisedProgramManager
    {
        public static Core.Model.UnsynchronisedProgram Get(Core.Model.Account account, int id)
        {
            return UnsynchronisedProgramRepository.Get(account, id);
        }

        public static IList<Core.Model.UnsynchronisedProgram> GetAll(Core.Model.Account account)
        {
            return new List<UnsynchronisedProgram>(UnsynchronisedProgramRepository.GetAll(account));
        }

        /// <summary>
        /// Save user program model.
        /// </summary>
        /// <param name="item">UserProgram model.</param>
        public static int Save(Core.Model.Account account, Core.Model.UnsynchronisedProgram item)
        {
            return UnsynchronisedProgramRepository.Save(account, item);
        }

        /// <summary>
        /// Delete user program model with specified identifier.
        /// </summary>
        /// <param name="id">UserProgram model identifier.</param>
        public static int Delete(Core.Model.Account account, int id)
        {
            return UnsynchronisedProgramRepository.Delete(account, id);
        }

        /// <summary>
        /// Uploads a user program model, after which the local model is deleted.
        /// </summary>
        /// <param name="program">User program model to upload.</param>
        /// <param name="success">Called on success.</param>
        /// <param name="error">Called on failure.</param>
        public static void PostUnsynchronisedProgramToServer(Core.Model.Account account, Core.Model.UnsynchronisedProgram program, EventHandler success, EventHandler error)
        {
            var parameters = program.GetAsParameters();
            // ServerId 0 means the server has no copy yet, so the program is created with POST;
            // any other value updates it with PUT.
            var method = program.ServerId == 0 ? AdvanchedWebClient.HttpMethod.POST : AdvanchedWebClient.HttpMethod.PUT;

            AdvanchedWebClient.GetJson<int>(account, Webservice.BaseUrlV1 + "/program",
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    // Only an int result counts as a reply; any other object, including null, goes
                    // to the error callback.
                    if (args.Object is int iid)
                    {
                        // A non-positive id is treated as a failed upload, and the program is kept
                        // as it was.
                        if (iid > 0)
                        {
                            // The record is saved as synchronised with its server id before the
                            // download. If the download then fails, the local copy stays, and a
                            // later upload of it would use PUT.
                            program.IsSynchronised = true;
                            program.ServerId = iid;
                            Save(account, program);

                            ProgramManager.Download(account, iid,
                                () =>
                                {
                                    // The delete runs on a separate long-running task, so success
                                    // is signalled without waiting for it and may fire before the
                                    // record is gone.
                                    Task.Factory.StartNew(() => { Delete(account, program.Id); }, TaskCreationOptions.LongRunning);
                                    success?.Invoke(sender, new EventArgs());
                                },
                                () =>
                                {
                                    // A failed download still reports success, since the upload
                                    // itself worked; the local record is kept.
                                    success?.Invoke(sender, new EventArgs());
                                });
                        }
                        else
                        {
                            error?.Invoke(sender, new EventArgs());
                        }
                    }
                    else
                    {
                        error?.Invoke(sender, new EventArgs());
                    }
                },
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    // A Forbidden response deletes the local record before the error callback;
                    // other failures leave it in place.
                    if (args.Status == System.Net.HttpStatusCode.Forbidden)
                    {
                        Delete(account, program.Id);
                    }

                    error?.Invoke(sender, new EventArgs());
                },
                method,
                parameters,
                true);
        }
    }
}
