/*
 * Shows and edits the signed-in employee's own profile: a photo, and a choice between the formal
 * and the informal display name. OnStart loads the settings container and the practitioner from
 * the local store, starts background syncs, and draws the screen once at the end. Each sync's
 * Completed handler reloads its data and redraws through UpdateScreen on the UI thread. Tapping
 * the photo area opens a camera-or-gallery dialog that shares one target file URI with
 * OnActivityResult, which reads the image back, scales it and keeps it as PNG bytes. Save posts
 * those bytes with the informal-name flag and closes the screen on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorroTiaLocalization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;

namespace MelleDor
{
    [Activity(Label = "Settings Manage Employee Settings", Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize))]
    [Security(Level = AccessLevel.Employee)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    public class PractitionerSettings : BasePracticeActivity
    {
        /// <summary>
        /// Starts at Free; OnStart replaces it with the practice's license type, or with the enum
        /// default when there is no practice.
        /// </summary>
        private LicenseType licenseType = LicenseType.Free;
        SettingsContainer settings;
        Account account;
        Practitioner practitioner;
        ScrollView settingsList;
        TextView noSettings;

        TextView editPhoto;
        ImageView photo;
        /// <summary>
        /// PNG bytes of a photo that was picked but not yet saved. While this is non-null,
        /// UpdateScreen does not download the server photo over it. A successful save and OnDestroy
        /// set it back to null.
        /// </summary>
        byte[] newPhotoBytes = null;

        private LinearLayout nameFormatContainer;
        private TextView nameFormatTitle;
        private TextView nameFormat;
        private CheckBox nameFormatInformal;
        /// <summary>
        /// Passed to StartActivityForResult so that OnActivityResult can tell a camera result from
        /// a gallery result; the two values only need to differ.
        /// </summary>
        const int REQ_CODE_CAMERA = 182;
        const int REQ_CODE_GALLERY = 128;
        /// <summary>
        /// imageFromCam holds the bitmap as read from the chosen source, and useImage holds the
        /// possibly scaled copy that is shown and compressed. Both are disposed after each pick and
        /// again in OnDestroy.
        /// </summary>
        Bitmap imageFromCam = null;
        Bitmap useImage = null;
        /// <summary>
        /// The source chooser built by StartCamera; it is null until the photo area is first
        /// tapped.
        /// </summary>
        Dialog sourceDialog = null;
        Practice practice;
        /// <summary>
        /// Static, so the URI set by StartCamera is still there when a new instance of this
        /// activity is created in the same process. imageUriString holds the same value as text,
        /// and the camera branch of OnActivityResult parses it when imageUri is null.
        /// </summary>
        private static Android.Net.Uri imageUri;
        private static string imageUriString;

        private delegate void MyDelegate();

        View _content;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            //create view
            SetContentView(Resource.Layout.practitioner_settings);
            // Root view for the FindViewById lookups below; the save button is looked up on the
            // activity itself instead.
            _content = GetContentView();

            //Init header title
            InitializeHeaderTitle(false);

            //init main view
            settingsList = _content.FindViewById<ScrollView>(Resource.Id.settingsView);
            // Both views start hidden; UpdateScreen makes exactly one of them visible once it
            // knows whether settings and practitioner are loaded.
            settingsList.Visibility = ViewStates.Gone;
            noSettings = _content.FindViewById<TextView>(Resource.Id.noSettingsView);
            noSettings.Visibility = ViewStates.Gone;

            //setup header fields
            LinearLayout photoBox = _content.FindViewById<LinearLayout>(Resource.Id.photoBox);
            photoBox.Clickable = true;
            editPhoto = _content.FindViewById<TextView>(Resource.Id.editPhotoTitle);
            editPhoto.Text = TranslationManager.Translate("Employee Setting Change Photo");
            photo = _content.FindViewById<ImageView>(Resource.Id.employeeImage);

            //setup settings part fields
            nameFormatContainer = _content.FindViewById<LinearLayout>(Resource.Id.nameFormatBg);
            nameFormatTitle = _content.FindViewById<TextView>(Resource.Id.nameFormatTitle);
            nameFormatTitle.Text = TranslationManager.Translate("Employee Setting Change DisplayName").ToUpperInvariant();
            nameFormat = _content.FindViewById<TextView>(Resource.Id.nameFormat);
            nameFormatInformal = _content.FindViewById<CheckBox>(Resource.Id.nameFormatIsInformal);
            nameFormatInformal.Text = TranslationManager.Translate("Employee Setting Change DisplayNameType Informal");
            // Click rather than a checked-change event, so only a user tap updates settings;
            // setting Checked from UpdateScreen does not raise it.
            nameFormatInformal.Click += NameFormatChanged;

            //Set Click event for Photo
            photoBox.Click += (a, b) =>
            {
                // Opens the dialog offering the camera or the gallery as photo source.
                StartCamera();
            };

            ////Init bottom buttons
            var savebtn = FindViewById<Button>(Resource.Id.saveButton);
            StyleButton(this, savebtn);
            savebtn.Click += SaveSettings;
            savebtn.Text = TranslationManager.Translate("Settings Save");
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Loading happens in OnStart, so the data is read again each time the activity becomes
            // visible.
            account = GetAccount();

            //Load SettingsContainer
            settings = SettingsManager.Get(account);

            //Load Practitioner
            practitioner = PractitionerManager.Get(account, account.Id);

            practice = account.GetPractice();
            // The null-conditional means a missing practice yields default(LicenseType) instead of
            // an exception.
            licenseType = practice?.LicenseType ?? default(LicenseType);

            SyncDataManager settingsSync = new SyncDataManager(account);
            // If the store still has no container after the sync, an empty one marked IsDirty is
            // used. The screen then shows the name fields instead of the no-settings view.
            settingsSync.Completed += delegate
            {
                SettingsContainer cont = SettingsManager.Get(account);
                //Create if empty
                if (cont == null)
                {
                    cont = new SettingsContainer();
                    cont.IsDirty = true;
                }
                settings = cont;
                // Completed comes from a background task; the views are changed on the UI thread.
                RunOnMyUIThread(UpdateScreen);
            };
            // The sync starts before the first UpdateScreen below, so its handler may redraw the
            // screen a second time later.
            settingsSync.Sync(SyncFlags.GetSettingsFromServer);

            // A second sync runs only when no practitioner is stored locally, and its handler
            // redraws only if that sync found one.
            if (practitioner == null)
            {
                SyncDataManager practitionerSync = new SyncDataManager(account);
                practitionerSync.Completed += delegate
                {
                    practitioner = PractitionerManager.Get(account, account.Id);
                    if (practitioner != null)
                        RunOnMyUIThread(UpdateScreen);
                };
                practitionerSync.Sync(SyncFlags.GetPractitionerForAccount);
            }

            //update screen
            UpdateScreen();
        }

        /// <summary>
        /// Called from OnStart and from sync callbacks, so it must tolerate repeated calls. While
        /// settings or practitioner is null, it shows the no-settings view and returns early.
        /// Otherwise it fills the photo and name fields. The photo comes from a fresh
        /// PractitionerManager lookup, while the null checks use the field.
        /// </summary>
        protected void UpdateScreen()
        {
            //get practitioner again
            Practitioner currentPractitioner = PractitionerManager.Get(account, account.Id);
            settingsList.Visibility = (settings == null || practitioner == null) ? ViewStates.Gone : ViewStates.Visible;
            noSettings.Visibility = (settings == null || practitioner == null) ? ViewStates.Visible : ViewStates.Gone;

            //load data in ui
            if (settings == null)
                return;

            if (practitioner == null)
                return;

            //load photo
            if (!string.IsNullOrEmpty(currentPractitioner.PictureUrl) && newPhotoBytes == null)
            {
                // For example, PictureUrl "/img/p.png" gives ServerUrl followed by
                // "/img/p.png?width=100&height=50".
                string url = Webservice.ServerUrl + currentPractitioner.PictureUrl + "?width=" + 100 + "&height=" + 50;
                Core.Utils.Web.AdvanchedWebClient.GetImage(GetAccount(), url, delegate (object sender, Core.Utils.Web.AdvanchedWebClient.WebResponseEventArgs args)
                    {
                        // The download callback is marshalled to the UI thread before touching
                        // views, and it does nothing once the activity is finishing.
                        RunOnUiThread(() =>
                        {
                        if (IsFinishing)
                                return;

                            using (Bitmap image = BitmapFactory.DecodeByteArray(args.Data, 0, args.Data.Length))
                            {
                                photo.Invalidate();
                                photo.SetImageBitmap(null);
                                photo.SetImageBitmap(image);
                            }
                        });
                    }, null, false, true, "practitionerPhoto");
            }

            //is there no informal name? then skip option and use formal name..
            if (!settings.DisplayInformalName && string.IsNullOrEmpty(settings.InformalName))
            {
                // For example, with DisplayInformalName false and InformalName empty, the checkbox
                // is hidden and FormalName is shown. With InformalName "Jo" and the flag false,
                // the checkbox shows unchecked and FormalName is still displayed.
                nameFormatInformal.Visibility = ViewStates.Gone;
                nameFormat.Text = settings.FormalName;
            }
            else
            {
                nameFormatInformal.Visibility = ViewStates.Visible;

                //Set the Account Name type depending on settings
                if (settings.DisplayInformalName)
                {
                    nameFormat.Text = settings.InformalName;
                    nameFormatInformal.Checked = true;
                }
                else
                {
                    nameFormatInformal.Checked = false;
                    nameFormat.Text = settings.FormalName;
                }
            }
        }

        /// <summary>
        /// Results other than Ok, such as a cancelled camera, skip straight to base. Both branches
        /// then read the bitmap, scale it if needed, compress it into newPhotoBytes and show it in
        /// photo.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                if (requestCode == REQ_CODE_GALLERY)
                {
                    // The gallery branch runs through RunOnMyUIThread, while the camera branch
                    // below runs directly in this callback.
                    RunOnMyUIThread(delegate
                    {
                        // After Android recreated this screen while the gallery was open, no dialog is left.
                        sourceDialog?.Dismiss();
                        // A read that fails must not leave the last pick's bitmap, disposed below, in use.
                        imageFromCam = null;
                        try
                        {
                            // data.Data is the content URI that was picked; without one, the file
                            // URI prepared by StartCamera is read instead.
                            if (data.Data != null)
                            { imageUri = data.Data; }
                            imageFromCam = MelleDor.Graphics.ReadBitmap(this, imageUri);
                        }
                        catch (Java.Lang.OutOfMemoryError)
                        {
                            // After an out-of-memory error only a toast is shown; imageFromCam
                            // stays null, so the scaling block is skipped.
                            MelleDor.GaltatoToast.ShowToast(this, Resource.String.ERROR_PHOTOS_OUTOFMEM, ToastType.Error);
                        }
                        catch (Exception ex)
                        {
                            MelleDor.GaltatoToast.ShowToast(this, "Foutmelding B) " + ex.Message, Android.Graphics.Color.Transparent, Android.Graphics.Color.Transparent, null, ToastLength.Long);
                        }

                        if (imageFromCam != null)
                        {
                            try
                            {
                                // A 1024x768 picture exceeds the limits, so it goes through
                                // ScaleDownBitmap with 640 and the original is recycled. A 600x400
                                // picture is used as it is.
                                if ((imageFromCam.Width > 640) || (imageFromCam.Height > 480))
                                {
                                    useImage = MelleDor.Graphics.ScaleDownBitmap(imageFromCam, 640, true);
                                    imageFromCam.Recycle();
                                }
                                else
                                {
                                    useImage = imageFromCam;
                                }

                                using (MemoryStream ms = new MemoryStream())
                                {
                                    // PNG is lossless, so Android's Bitmap.Compress ignores the
                                    // quality value 80 here.
                                    useImage.Compress(Bitmap.CompressFormat.Png, 80, ms);
                                    newPhotoBytes = ms.ToArray();
                                }
                                photo.SetImageBitmap(useImage);
                            }
                            finally
                            {
                                if (imageFromCam != null)
                                { imageFromCam.Dispose(); }
                                if (useImage != null)
                                { useImage.Dispose(); }
                            }
                        }
                    });
                }
                else if (requestCode == REQ_CODE_CAMERA)
                {
                    // Cleared first so that a failed read does not reuse the previous pick's
                    // bitmap. The camera wrote its picture to the URI passed as ExtraOutput.
                    imageFromCam = null;
                    try
                    {
                        imageFromCam = MelleDor.Graphics.ReadBitmap(this, imageUri != null ? imageUri : Android.Net.Uri.Parse(imageUriString));
                    }
                    catch (Java.Lang.OutOfMemoryError)
                    {
                        MelleDor.GaltatoToast.ShowToast(this, Resource.String.ERROR_PHOTOS_OUTOFMEM, ToastType.Error);
                    }
                    catch (Exception ex)
                    {
                        MelleDor.GaltatoToast.ShowToast(this, "Foutmelding B) " + ex.Message, Android.Graphics.Color.Transparent, Android.Graphics.Color.Transparent, null, ToastLength.Long);
                    }

                    if (imageFromCam != null)
                    {
                        try
                        {
                            if ((imageFromCam.Width > 640) || (imageFromCam.Height > 480))
                            {
                                useImage = MelleDor.Graphics.ScaleDownBitmap(imageFromCam, 640, true);
                                imageFromCam.Recycle();
                            }
                            else
                            {
                                useImage = imageFromCam;
                            }

                            using (MemoryStream ms = new MemoryStream())
                            {
                                useImage.Compress(Bitmap.CompressFormat.Png, 80, ms);
                                newPhotoBytes = ms.ToArray();
                            }
                            photo.SetImageBitmap(useImage);
                        }
                        finally
                        {
                            if (imageFromCam != null)
                            { imageFromCam.Dispose(); }
                            if (useImage != null)
                            { useImage.Dispose(); }
                        }
                    }
                }
            }

            // base runs for every result, whatever the request code.
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Changes only the in-memory settings and the visible name; nothing reaches the server
        /// until Save.
        /// </summary>
        private void NameFormatChanged(object sender, EventArgs e)
        {
            settings.DisplayInformalName = nameFormatInformal.Checked;
            if (settings.DisplayInformalName)
            {
                nameFormat.Text = settings.InformalName;
            }
            else
            {
                nameFormat.Text = settings.FormalName;
            }
        }

        private void StartCamera()
        {
            this.HideSoftKeyboard();
            // The URI is created before the dialog opens, so both sources use it, and every pick
            // targets the same fixed file name. The authority passed is the package name, so the
            // FileProvider in the manifest must use that authority and cover the folder from
            // GenerateFilePath, or GetUriForFile throws.
            imageUri = AndroidX.Core.Content.FileProvider.GetUriForFile(this, PackageName, new Java.IO.File(GenerateFilePath("medewerker")));
            imageUriString = imageUri.ToString();

            string[] options = { TranslationManager.Translate("Settings Photo New"), TranslationManager.Translate("Settings Photo Select From Library") };
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(TranslationManager.Translate("Settings Photo Select Source"));

            // -1 means no item is preselected. Picking item 0 or 1 starts that source and hides
            // the dialog; other values of Which are ignored.
            builder.SetSingleChoiceItems(options, -1, (sender, args) =>
            {
                RunOnMyUIThread(delegate
                {
                    switch (args.Which)
                    {
                        case 0:
                            UseCameraAsSource();
                            sourceDialog.Hide();
                            break;

                        case 1:
                            UseGalleryAsSource();
                            sourceDialog.Hide();
                            break;
                    }
                });
            });

            builder.SetCancelable(true);
            // The empty handler still closes the dialog, because AlertDialog dismisses itself on a
            // button press.
            builder.SetNegativeButton(TranslationManager.Translate("Button cancel"), delegate (object sender, DialogClickEventArgs e) { });
            sourceDialog = builder.Create();
            sourceDialog.Show();
        }

        private void UseCameraAsSource()
        {
            Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            // ExtraOutput tells the camera app where to write the full-size picture, which
            // OnActivityResult then reads back.
            intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, imageUri);

            try
            {
                //Open camera
                this.StartActivityForResult(intent, REQ_CODE_CAMERA);
            }
            catch (Exception ex)
            {
                MelleDor.GaltatoToast.ShowToast(this, "Foutmelding C) " + ex.Message, Android.Graphics.Color.Transparent, Android.Graphics.Color.Transparent, null, ToastLength.Long);
            }
        }

        private void UseGalleryAsSource()
        {
            RunOnMyUIThread(delegate
            {
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, imageUri);

                try
                {
                    this.StartActivityForResult(Intent.CreateChooser(intent, "Selecteer foto"), REQ_CODE_GALLERY);
                }
                catch (Exception ex)
                {
                    MelleDor.GaltatoToast.ShowToast(this, "Foutmelding C) " + ex.Message, Android.Graphics.Color.Transparent, Android.Graphics.Color.Transparent, null, ToastLength.Long);
                }
            });
        }

        /// <summary>
        /// Builds a path like &lt;files dir&gt;/files/&lt;name&gt;, in the folder the app's FileProvider
        /// shares with the camera app; the folder is created when missing.
        /// </summary>
        private string GenerateFilePath(string name)
        {
            string folder = global::System.IO.Path.Combine(FilesDir.AbsolutePath, "files");
            // Directory.CreateDirectory does nothing when the folder already exists, so repeated
            // calls are harmless.
            global::System.IO.Directory.CreateDirectory(folder);
            return global::System.IO.Path.Combine(folder, name);
        }

        /// <summary>
        /// The server callbacks are marshalled back with RunOnUiThread. On success, the pending
        /// photo is cleared and the screen closes. On failure, only a toast appears, and the screen
        /// and the picked photo stay so the user can save again.
        /// </summary>
        private void SaveSettings(object sender, EventArgs e)
        {
            var licenseType = practice?.LicenseType ?? default(LicenseType);
            ShowProgress(Resource.String.SYNC_SAVING_SETTINGS, Resource.String.SYNC_SAVING_SETTINGS, false);
            PractitionerManager.PostPractitionerUpdateToServer(account, false, newPhotoBytes, settings.DisplayInformalName, delegate
            {
                RunOnUiThread(() =>
                {
                    GaltatoToast.ShowToast(this, Resource.String.SETTINGS_SAVED, ToastType.Notify);
                    newPhotoBytes = null;
                    CloseScreen();
                });
            }, delegate
            {
                RunOnUiThread(() =>
                {
                    GaltatoToast.ShowToast(this, Resource.String.SAVE_PRAC_SETT_FAIL, ToastType.Error);
                });
            }, false);
        }

        private void CloseScreen() { Finish(); }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            newPhotoBytes = null;
            // Disposes the managed wrappers of the views and bitmaps after base.OnDestroy; null
            // entries, such as bitmaps when no photo was picked, are skipped.
            var disposables = new List<IDisposable>()
        {
              settingsList
            , noSettings
                        , photo
            , editPhoto
            , imageFromCam
            , useImage,
        };
            foreach (var disposable in disposables)
            {
                if (disposable != null)
                { disposable.Dispose(); }
            }
        }
    }
}
