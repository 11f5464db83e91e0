/*
 * Fetches program results from a web service, either for the signed-in account or, when a
 * practitioner is signed in, for the client they have selected. It reports every outcome through
 * events rather than return values. Each Load method first checks the account's selection, then
 * builds a URL. It starts an asynchronous JSON request and raises its event with a valid flag and
 * the parsed object. The remaining classes are the shapes that the JSON is read into.
 */
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleDor.Core
{
    public class ResultsService
    {
        /// <summary>
        /// When valid is false the response passed is always null, so handlers should check the
        /// flag before using the object.
        /// </summary>
        public delegate void ResultListResponseEventHandler(object sender, bool valid, ResultListResponse response);

        public event ResultListResponseEventHandler ResultListLoaded;

        public delegate void TherapyResponseEventHandler(object sender, bool valid, TherapyResult response);

        public event TherapyResponseEventHandler TherapyResultLoaded;

        public delegate void HWOResponseEventHandler(object sender, bool valid, HWOResult response);

        public event HWOResponseEventHandler HWOResultLoaded;


        /// <summary>
        /// Read again on every Load call, so a change to SelectedClientId between calls changes the
        /// next request.
        /// </summary>
        private Account account;

        public ResultsService(Account account)
        {
            this.account = account;
        }

        

        public void LoadResultList()
        {
            // A practitioner with no client selected (-1) gets no request at all. The event fires
            // synchronously before this method returns, so handlers must be attached before the
            // call.
            if ((account.IsPractitioner && account.SelectedClientId == -1))
            {
                ResultListLoaded?.Invoke(this, false, null);
                return;
            }

            var url = Webservice.BaseUrlV1LaravelApp + $"/therapy/program-results";
            // The dossier_id query is added only when a practitioner views someone other than
            // themselves. For example, Id 5 with selection 12 gives "?dossier_id=12". A selection
            // of 5 sends no query, the same request a non-practitioner makes.
            if ((account.IsPractitioner && account.SelectedClientId != -1 && account.SelectedClientId != account.Id))
            {
                url += $"?dossier_id={account.SelectedClientId}";
            }

            AdvanchedWebClient.GetJson<ResultListResponse>(account, url, (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
            {
                // A null object or one of another type fails this test and is reported as invalid
                // instead of throwing.
                if (args.Object is ResultListResponse)
                {
                    var obj = (ResultListResponse)args.Object;

                    if (obj.Therapy != null)
                    {
                        // Drops entries whose type is exactly "reading"; the comparison is
                        // case-sensitive, and the HWO list is passed through unfiltered.
                        obj.Therapy = obj.Therapy.Where(o => o.ActivityType != "reading").ToList();
                    }

                    ResultListLoaded?.Invoke(this, true, obj);
                    return;
                }

                ResultListLoaded?.Invoke(this, false, null);

            },
            (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
            {
                // The failure callback gives handlers no error detail; they only see valid set to
                // false.
                ResultListLoaded?.Invoke(this, false, null);
                return;
            });
        }

        /// <summary>
        /// Follows the same selection and dossier_id rules as LoadResultList, with the id placed in
        /// the path and no filtering of the result.
        /// </summary>
        public void LoadTherapyResult(int id)
        {
            if ((account.IsPractitioner && account.SelectedClientId == -1))
            {
                TherapyResultLoaded?.Invoke(this, false, null);
                return;
            }

            var url = Webservice.BaseUrlV1LaravelApp + $"/therapy/program-results/therapy/{id}";
            if ((account.IsPractitioner && account.SelectedClientId != -1 && account.SelectedClientId != account.Id))
            {
                url += $"?dossier_id={account.SelectedClientId}";
            }
            AdvanchedWebClient.GetJson<TherapyResult>(account, url, (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
            {
                if (args.Object is TherapyResult)
                {
                    var obj = (TherapyResult)args.Object;

                    TherapyResultLoaded?.Invoke(this, true, obj);
                    return;
                }

                TherapyResultLoaded?.Invoke(this, false, null);

            },
            (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
            {
                TherapyResultLoaded?.Invoke(this, false, null);
                return;
            });
        }

        /// <summary>
        /// Same flow as LoadTherapyResult, against the hwo path and raising HWOResultLoaded.
        /// </summary>
        public void LoadHWOResult(int id)
        {
            if ((account.IsPractitioner && account.SelectedClientId == -1))
            {
                HWOResultLoaded?.Invoke(this, false, null);
                return;
            }

            var url = Webservice.BaseUrlV1LaravelApp + $"/therapy/program-results/hwo/{id}";
            if ((account.IsPractitioner && account.SelectedClientId != -1 && account.SelectedClientId != account.Id))
            {
                url += $"?dossier_id={account.SelectedClientId}";
            }
            AdvanchedWebClient.GetJson<HWOResult>(account, url, (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
            {
                if (args.Object is HWOResult)
                {
                    var obj = (HWOResult)args.Object;

                    HWOResultLoaded?.Invoke(this, true, obj);
                    return;
                }

                HWOResultLoaded?.Invoke(this, false, null);

            },
            (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
            {
                HWOResultLoaded?.Invoke(this, false, null);
                return;
            });
        }
    }

    /// <summary>
    /// One therapy row of the list. ActivityType is read from the JSON field "type", which is what
    /// the reading filter tests.
    /// </summary>
    public class Therapy : IProgramResult
    {
        public int Id { get; set; }
        public string Title { get; set; }
        [JsonProperty("type")]
        public string ActivityType { get; set; }
        public string Status { get; set; }
        public int Week { get; set; }

        public int GetId()
        {
            return Id;
        }

        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// A fixed tag that lets callers holding only IProgramResult tell therapy rows from HWO
        /// rows.
        /// </summary>
        public string GetResultType()
        {
            return "Therapy";
        }
    }

    public class HWO : IProgramResult
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int ResultVersion { get; set; }
        public int Results { get; set; }

        public int GetId()
        {
            return Id;
        }

        public string GetTitle()
        {
            return Title;
        }

        public string GetResultType()
        {
            // Fixed tag distinguishing HWO rows from therapy rows behind IProgramResult.
            return "HWO";
        }

    }

    /// <summary>
    /// Either list may be null when the JSON omits it; LoadResultList checks only Therapy for null
    /// before filtering.
    /// </summary>
    public class ResultListResponse
    {
        public List<Therapy> Therapy { get; set; }
        public List<HWO> HWO { get; set; }
    }

    public class Frequency
    {
        public int Weeks { get; set; }
        public int Total { get; set; }
        public int Completed { get; set; }
        public int Skipped { get; set; }
        public int Todo { get; set; }
    }
}
