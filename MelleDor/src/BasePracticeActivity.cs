/*
 * Fills the shared practice header on an activity: the account name, practice name, logo, icon and
 * contact button. InitializePracticeData checks the account and hands off to the static Init,
 * which any Activity whose layout carries these view ids can also call directly. Init looks up the
 * header views once and then writes their text and visibility through RunOnUiThread actions, each
 * guarded by IsFinishing, because those actions and the image callbacks can run after the screen
 * has started closing. A static weak table keyed by the contact button remembers the click handler
 * last attached to it, so a repeated Init swaps that handler instead of adding a second one.
 * InvalidateAdapter is a separate helper that tells an adapter its data changed and catches the
 * listed exception types.
 */
using System;
using Android.App;
using Android.OS;
using Android;
using Android.Media;
using Android.Runtime;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content;
using Android.Webkit;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Net;
using MelleDor.Adapters;
using MelleDor.BL.Managers;
using MelleDor.Core.Utils;
using MelleDor.Core.Utils.Web;

namespace MelleDor
{
    /// <summary>
    /// Base activity for activities that show data about the practice.
    /// </summary>
    public abstract class BasePracticeActivity : BaseActivity
    {
        /// <summary>
        /// Initialize the basic header information.
        /// </summary>
        /// <param name="account">The current account.</param>
        /// <param name="practice">The current practice.</param>
        protected void InitializePracticeData(Account account, Practice practice)
        {
            // A null account is reported through ExceptionOrToast with the name "account" and
            // leaves the header as it is. A null practice is allowed here and is handled inside
            // Init.
            if (account == null)
            {
                ExceptionOrToast("account");
                return;
            }

            // This activity is passed as the context, so every view lookup in Init searches this
            // activity's own layout.
            Init(this, account, practice);
        }

		/// <summary>The contact click handler Init added to each header's contact button.</summary>
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<View, EventHandler> contactHandlers = new System.Runtime.CompilerServices.ConditionalWeakTable<View, EventHandler>();

		/// <summary>
		/// Each header view that the layout lacks is skipped. The image requests finish through
		/// callbacks, so this method returns before any logo or icon is shown.
		/// </summary>
		public static void Init(Activity context, Account account, Practice practice)
        {
            var practiceNameView = context.FindViewById<TextView>(Resource.Id.TextViewHeaderPractice);
            bool practiceLogoExists = false;
            // Only the presence of the logo and icon views is recorded here; the image callbacks
            // look them up again by id when they run.
            using (var iv = context.FindViewById<ImageView>(Resource.Id.ImageViewHeader)) practiceLogoExists = iv != null;
            bool practiceIconExists = false;
            using (var iv = context.FindViewById<ImageView>(Resource.Id.ImageViewHeaderIcon)) practiceIconExists = iv != null;
            View btnContact = context.FindViewById(Resource.Id.IconContact);
            TextView accountName = context.FindViewById<TextView>(Resource.Id.teamName);

            if (accountName != null)
            {
                // The name is written in a posted UI action that may run after Init has returned.
                // The IsFinishing check stops writes to a screen that is already closing.
                context.RunOnUiThread(() =>
                {
                    if (context.IsFinishing) return;

                    if (accountName != null)
                    {
                        string name = "";
                        // A practitioner on AccountHome sees the user name. A practitioner on any
                        // other screen sees the selected practitioner's name, or the user name
                        // when none is selected. Any other account always sees the user name.
                        if (account.IsPractitioner)
                        {
                            // This is an exact type comparison, so a subclass of AccountHome takes
                            // the selected-practitioner branch.
                            if (context.GetType().Equals(typeof(AccountHome)))
                            {
								name = account.UserName;
                            }
                            else
                            {
                                Practitioner currentPractitioner = account.GetSelectedPractitioner();
								name = currentPractitioner != null ? currentPractitioner.Name : account.UserName;
							}
							
                        }
                        else
                        {
                            name = account.UserName;
                        }

                        accountName.Text = name;
                        accountName.Visibility = ViewStates.Visible;
                    }
                });
            }

            // Without a practice only the account name is filled in. The practice name, images and
            // contact button keep the state the layout gave them.
            if (practice == null) return;

            if (practiceNameView != null)
            {
                context.RunOnUiThread(() =>
                {
                    if (context.IsFinishing) return;

                    if (practiceNameView != null)
                    {
                        practiceNameView.Text = practice.Name;
                        practiceNameView.Visibility = ViewStates.Visible;
                    }
                });
            }

            // Contact shows LogoPractice when it is set, while every other screen shows Logo. Both
            // need a non-blank Logo before anything is requested.
            if (practiceLogoExists && !string.IsNullOrWhiteSpace(practice.Logo))
            {
                bool cachedImage = true;
                // The stored logo path is appended directly to the server url, so it has to be a
                // path relative to that server.
                string url = Webservice.ServerUrl + practice.Logo;
                if (context is Contact && !string.IsNullOrWhiteSpace(practice.LogoPractice))
                {
                    url = Webservice.ServerUrl + practice.LogoPractice;
                }

                // Both the success callback and the error callback post their work back to the UI
                // thread. The response may come from the cache, and forceRequest is false.
                AdvanchedWebClient.GetImage(account, url,
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    try
                    {
                        context.RunOnUiThread(() =>
                        {
                            if (context.IsFinishing) return;

                            ImageView imagePractice = context.FindViewById<ImageView>(Resource.Id.ImageViewHeader);
                            // A null or empty payload leaves the view as it was. Only the error
                            // callback hides the view, and it uses Invisible, so the header keeps
                            // the view's space.
                            if (imagePractice != null && args.Data != null && args.Data.Length > 0)
                            {
                                using (var bm = Graphics.ReadBitmap(args.Data, resample: false))
                                {
                                    try
                                    {
										imagePractice.SetImageBitmap(bm);
                                        imagePractice.Visibility = ViewStates.Visible;
                                    }
                                    catch(System.ArgumentException ex)
                                    {

                                    }
                                }
                            }
						});
                    }
                    catch (Exception ex)
                    {
                    }
                },
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    // error
                    try
                    {
                        context.RunOnUiThread(() =>
                        {
                            if (context.IsFinishing) return;

                            ImageView imagePractice = context.FindViewById<ImageView>(Resource.Id.ImageViewHeader);
                            if (imagePractice != null) imagePractice.Visibility = ViewStates.Invisible;
                        });
                    }
                    catch
                    {
                        // skip
                    }
                }, forceRequest: false, useCache: cachedImage);
            }

            if (practiceIconExists)
            {
                // For example, with a blank Icon and a Logo of "/img/logo.png", the request goes
                // to ServerUrl + "/img/logo.png?width=96&height=96".
                if (!string.IsNullOrWhiteSpace(practice.Icon) || !string.IsNullOrWhiteSpace(practice.Logo))
                {
                    // The icon falls back to Logo when Icon is blank; it is requested at a 96 by
                    // 96 size.
                    AdvanchedWebClient.GetImage(account, Webservice.ServerUrl + ((string.IsNullOrWhiteSpace(practice.Icon) ? practice.Logo : practice.Icon) + "?width=96&height=96"),
                        (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                        {
                            // Please note the execution of this code could be delayed considerably!

                            try
                            {
                                context.RunOnUiThread(() =>
                                {
                                    if (context.IsFinishing) return;

                                    ImageView imagePractice = context.FindViewById<ImageView>(Resource.Id.ImageViewHeaderIcon);
                                    if (imagePractice != null && args.Data != null)
                                    {
                                        using (var bm = Graphics.ReadBitmap(args.Data, resample: false))
                                        {
                                            imagePractice.SetImageBitmap(bm);
                                            imagePractice.Visibility = ViewStates.Visible;
                                        }
                                    }
								});
                            }
                            catch (Exception ex)
                            {
                            }
                        },
                        (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                        {
                            // error
                            try
                            {
                                context.RunOnUiThread(() =>
                                {
                                    if (context.IsFinishing) return;

                                    ImageView imagePractice = context.FindViewById<ImageView>(Resource.Id.ImageViewHeaderIcon);
                                    if (imagePractice != null)
                                    {
                                        imagePractice.Visibility = ViewStates.Invisible;
                                        imagePractice.Dispose();
                                    }
                                });
                            }
                            catch (Exception ex)
                            {
                            }
                        }, forceRequest: false, useCache: true);
                }
            }

            // When the layout has no contact button, Init ends here.
            if (btnContact == null) return;

            // Only a true result attaches the click handler. Any other result hides the button.
            if (practice.HasLocations() == true)
            {
                // The appointment is read when the button is clicked, not when Init runs. On an
                // AppointmentActivity, that appointment lets OpenContactOrContactLocation open the
                // appointment's own location directly.
                EventHandler handleContactClick = delegate
                {
                    Appointment3 appointment = null;
					if (context is AppointmentActivity)
					{
						appointment = ((AppointmentActivity)context).GetAppointment();
					}

					Contact.OpenContactOrContactLocation(context, practice, appointment: appointment);
				};

                if (btnContact != null)
                {
                    // Init runs again on each start of the dashboard: the handler it added before is replaced.
                    if (contactHandlers.TryGetValue(btnContact, out var previous))
                    {
                        btnContact.Click -= previous;
                    }
                    // After the old handler has been removed, the table holds one entry for this
                    // button, paired with the handler about to be attached. The table references
                    // the view weakly, so its entry does not keep a destroyed screen's button
                    // alive.
                    contactHandlers.AddOrUpdate(btnContact, handleContactClick);
                    btnContact.Click += handleContactClick;
                }
            }
            else
            {
                context.RunOnUiThread(() =>
                {
                    if (context.IsFinishing) return;

                    if (btnContact != null)
                    {
                        // Gone removes the button from the layout, so no empty space is left in
                        // the header.
                        btnContact.Visibility = ViewStates.Gone;
                    }
                });
            }
        }

        /// <summary>
        /// A null adapter is ignored. The exception types caught below are swallowed, so a refresh
        /// request on a list that is being torn down does not end the activity.
        /// </summary>
        protected void InvalidateAdapter(BaseAdapter adapterToInvalidate)
        {
            if (adapterToInvalidate == null) return;

            try
            {
                adapterToInvalidate.NotifyDataSetChanged ();
            }
            catch (Java.Lang.IllegalStateException ex)
            {
                // Thrown when the listview objects are corrupted. This happens when an activity is restarted too fast after finish.
            }
            catch (NullReferenceException ex)
            {
            }
            catch (Java.Lang.NullPointerException ex)
            {
            }
        }
    }
}
