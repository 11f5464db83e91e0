/*
 * Hosts a Xamarin.Forms scanning page inside an Android activity and connects that page to the
 * MiriTia.Scanflow camera scanner through IScanFlow. OnCreate picks the page by account type and
 * mounts it as a fragment. Init copies the Dutch OCR training data from app resources into a
 * tessdata directory, then initialises ScanFlow with the licence key; StartScanning points OCR at
 * that directory. StartScanning keeps a TaskCompletionSource in a static field and launches the
 * scanner, and OnActivityResult later completes that stored task with the multi-page document URL
 * or an exception.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Android.OS;
using MelleDor;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Android.App.Application;
using MelleDor.Core.Pages;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using MelleDor.Core;
using MiriTia.Scanflow;
using MelleDor.Core.Interfaces;
using Java.IO;
using System.Collections.Generic;

namespace MelleDor
{
    [Activity(Label = "Menu DocumentScan", Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize)]
    [Security(Level = AccessLevel.Patient)]
    [Menu(MenuVisible = true)]
    [XamarinForms(Init = true)]
    public class DocumentScan : BaseActivity, IScanFlow
    {
        Android.Views.View _content;
        /// <summary>
        /// Static, so the fragment reference is shared by every instance of the activity and is
        /// replaced on each OnCreate.
        /// </summary>
        private static AndroidX.Fragment.App.Fragment DocumentScanFragment;
        public static Form FormsItem;
        /// <summary>
        /// Static and shared: each StartScanning call replaces it, and OnActivityResult completes
        /// whichever task is stored at that moment, so a replaced, unfinished task is never
        /// completed by this class.
        /// </summary>
        private static TaskCompletionSource<string> currentTask;
        /// <summary>
        /// Pairs a file name with the raw resource it is copied from; the name follows Tesseract's
        /// "&lt;language&gt;.traineddata" pattern, so the "nld" language set in StartScanning finds
        /// it in the tessdata directory.
        /// </summary>
        private List<KeyValuePair<string, int>> OcrFiles
            = new List<KeyValuePair<string, int>>
            {
                new KeyValuePair<string, int>("nld.traineddata", Resource.Raw.nld),
            };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.document_scan);
            _content = GetContentView();
            InitializeHeaderTitle(false);

            // Practitioners get ScanPage; every other account gets ScanPageClient, which is told
            // whether the activity was opened from intake.
            if (GetAccount().IsPractitioner)
            {
                DocumentScanFragment = Xamarin.Forms.Platform.Android.PageExtensions.CreateSupportFragment(new ScanPage(), this);
            }
            else
            {
                // A missing intent and a missing extra both give false.
                var fromIntake = Intent?.GetBooleanExtra("fromIntake", false) ?? false;
                DocumentScanFragment = Xamarin.Forms.Platform.Android.PageExtensions.CreateSupportFragment(new ScanPageClient(fromIntake),this);
            }
            // Mounts the chosen page into the layout's nav_host_document_scan container, replacing
            // whatever fragment was there.
            this.GetFragmentManager().BeginTransaction().Replace(Resource.Id.nav_host_document_scan, DocumentScanFragment).Commit();
            HideProgress();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding the result lets permission requests made through Xamarin.Essentials
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public async Task Init(string licenseKey)
        {
            // The OCR files are written before the licence check, and a failure of either is
            // returned as a faulted task instead of being thrown to the caller.
            await CopyTessDataFiles();
            ScanFlow.Init(Xamarin.Essentials.Platform.CurrentActivity, licenseKey);
        }

        public Task<string> StartScanning()
        {
            var ocrConfiguration = new ScanConfiguration.OcrConfiguration();
            ocrConfiguration.Languages = new Android.Runtime.JavaList<Java.Lang.String>() { new Java.Lang.String("nld") };
            // This is the directory CopyTessDataFiles fills, so the language file is only present
            // once Init has finished.
            ocrConfiguration.LanguagesDirectory = new Java.IO.File(GetTessDataDirectory());

            var scanConfiguration = new ScanConfiguration();
            scanConfiguration.ScanSource = ScanConfiguration.Source.Camera;
            scanConfiguration.ScanOcrConfiguration = ocrConfiguration;

            // Created before the launch, so a synchronous failure can fault it and the caller
            // still receives a task instead of an exception.
            currentTask = new TaskCompletionSource<string>();
            try
            {
                ScanFlow.ScanWithConfiguration(Xamarin.Essentials.Platform.CurrentActivity, scanConfiguration);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                currentTask.TrySetException(e);
            }
            // If the launch did not throw, this task stays pending until OnActivityResult
            // completes it.
            return currentTask.Task;
        }

        async Task CopyTessDataFiles()
        {
            var dir = GetTessDataDirectory();
            if (System.IO.File.Exists(dir))
                return;

            try
            {
                System.IO.Directory.CreateDirectory(dir);
                
                foreach (var file in OcrFiles)
                {
                    var path = System.IO.Path.Join(dir, file.Key);
                    // Existing files are never overwritten, so each file is written only once per
                    // storage location; a copy is written beside it and only then takes its name,
                    // so an interrupted copy is made again.
                    if(System.IO.File.Exists(path))
                        continue;

                    // Both streams are disposed before the Move, so the .part file is flushed and
                    // closed before it is renamed.
                    using (var fs = Xamarin.Essentials.Platform.CurrentActivity.Resources.OpenRawResource(file.Value))
                    using (var writeStream = new System.IO.FileStream(path + ".part", System.IO.FileMode.Create, System.IO.FileAccess.Write))
                       await fs.CopyToAsync(writeStream);
                    System.IO.File.Move(path + ".part", path);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: {0}", ex.Message);
                // Rethrown after logging, so Init's task faults and ScanFlow.Init is not reached.
                throw;
            }

        }

        private string GetTessDataDirectory()
        {
            // The tessdata folder sits under the app-specific external files directory.
            return System.IO.Path.Join(Application.Context.GetExternalFilesDir(null).AbsolutePath, "tessdata");
        }

        /// <summary>
        /// Uses the same task handoff as the public StartScanning, but passes a raw configuration
        /// dictionary to PluginBridge and has no catch, so a launch failure is thrown to the caller
        /// directly.
        /// </summary>
        private Task<string> StartScanning(System.Collections.Generic.IDictionary<string, Java.Lang.Object> configuration)
        {
            currentTask = new TaskCompletionSource<string>();

            PluginBridge.ScanWithConfiguration(Xamarin.Essentials.Platform.CurrentActivity, configuration);

            return currentTask.Task;
        }
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                // Converts the activity callback into the scanner's result object, which reports
                // either an error message or a result map.
                var result = PluginBridge.GetPromiseResultFromActivityResult(this, requestCode, (int)resultCode, data);
                if (result.IsError)
                {
                    // The null check covers a callback arriving when no scan was started, and
                    // TrySetException does nothing if the task is already complete.
                    currentTask?.TrySetException(new Exception(result.ErrorMessage));
                }
                else
                {
                    // On success the task's value is the document URL string; any exception while
                    // reading it is caught below and faults the task.
                    var multiPageDocumentUrl = result.Result["multiPageDocumentUrl"].ToString();
                    currentTask?.TrySetResult(multiPageDocumentUrl);
                }
            }
            catch (Exception exc)
            {
                currentTask?.TrySetException(exc);
            }

        }
    }
}
