/*
 * Four Android activities each host a Xamarin.Forms page inside an AndroidX fragment: an FAQ list,
 * an FAQ detail, a forms list and a form detail. The list screens subscribe to a "load" message,
 * and each one handles it by storing the item in a public static field and then starting its
 * detail activity. The detail activity reads that static field in OnCreate and closes itself if it
 * is null, so the field has to be set before StartActivity. Each list screen drops its
 * subscription in OnDestroy.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.OS;
using Android.Webkit;
using Android.Views;
using Task = System.Threading.Tasks.Task;
using MelleDor.Core;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Platform.Android;
using Fragment = AndroidX.Fragment.App.Fragment;
using View = Android.Views.View;
using Xamarin.Forms;
using MelleDor.Core.Model;
using MelleDor.Core.Pages;
using AndroidX.Fragment.App;
using Console = System.Diagnostics.Debug;

namespace MelleDor
{
    //FAQ
    [Activity(Label = "Menu FAQ", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    [XamarinForms(Init = true)]
    [Security(Level = AccessLevel.Patient)]
    [Menu(MenuVisible = true)]
    public class FAQ : BaseActivity
    {
        private View _content;
        /// <summary>
        /// Static, so every FAQ instance shares it, and each OnCreate replaces what an earlier
        /// instance stored.
        /// </summary>
        private static Fragment PageFragment;
        private string faqId;
        private string faqLabel;
        private string faqTitle;

        /// <summary>
        /// Written by LoadDetail and read by FAQDetail.OnCreate. This static field is the only
        /// route the selected item takes to the detail screen, because no intent extra carries it.
        /// </summary>
        public static Core.Model.FAQItem FAQItem;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SimpleContent);
            _content = GetContentView();

            // MessagingCenter matches on the sender type as well as the message name. That lets
            // this screen and BriteraForms both use "load" without receiving each other's
            // messages.
            Xamarin.Forms.MessagingCenter.Subscribe<Core.Model.FAQItem>(this, "load", LoadDetail);

            InitializeHeaderTitle(false);

            // Missing extras come back as null, and blank values fail the whitespace checks below,
            // so FAQPage keeps its own defaults for Label and ID.
            faqId = Intent.GetStringExtra("faq_id");
            faqLabel = Intent.GetStringExtra("faq_label");

            // When the "public" extra is absent it defaults to false.
            Core.Pages.FAQPage c = new Core.Pages.FAQPage(Intent.GetBooleanExtra("public", false));

            if (!string.IsNullOrWhiteSpace(this.faqLabel))
            {
                c.Label = this.faqLabel;
            }

            if (!string.IsNullOrWhiteSpace(this.faqId))
            {
                c.ID = this.faqId;
            }


            // Turns the Forms page into a support fragment that the AndroidX fragment manager can
            // place.
            PageFragment = c.CreateSupportFragment(this);

            // Replace removes whatever fragment sits in frame_container. Commit only schedules the
            // transaction, so the fragment is attached after OnCreate returns.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frame_container, PageFragment).Commit();

            HideProgress();
        }

        /// <summary>
        /// Runs when a "load" message is sent with a FAQItem as sender. The item is stored before
        /// StartActivity because FAQDetail reads FAQ.FAQItem in OnCreate and finishes itself when
        /// it is null.
        /// </summary>
        private void LoadDetail(Core.Model.FAQItem item)
        {
            FAQItem = item;
            StartActivity(new Intent(this, typeof(FAQDetail)));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Uses the same sender type and message name as Subscribe, so later "load" messages
            // stop reaching this destroyed activity.
            Xamarin.Forms.MessagingCenter.Unsubscribe<Core.Model.FAQItem>(this, "load");
        }
    }

    [Activity(Label = "Menu FAQ Detail", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    [XamarinForms(Init = true)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    [Security(Level = AccessLevel.Patient)]
    public class FAQDetail : BaseActivity
    {
        private View _content;
        private static Fragment frag;
        private string faqId;
        private string faqTitle;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SimpleContent);
            _content = GetContentView();
            // Unlike the list screens, the detail screen paints its content background with the
            // configured content colour.
            _content.SetBackgroundColor(Core.AppConfig.Current.GetContentBgColorRGB());

            InitializeHeaderTitle(false);

            // Covers the case where the activity starts with no selected item. The return stops a
            // page from being built with a null binding context.
            if (FAQ.FAQItem == null)
            {
                this.Finish();
                return;
            }

            FAQPageDetail c = new FAQPageDetail();
            // The page's bindings read their values from the selected FAQ item.
            c.BindingContext = FAQ.FAQItem;


            frag = c.CreateSupportFragment(this);

            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frame_container, frag).Commit();

            HideProgress();
        }
    }

    //Forms
    [Activity(Label = "Menu BriteraForms", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    [XamarinForms(Init = true)]
    [Security(Level = AccessLevel.Patient)]
    [Menu(MenuVisible = true)]
    public class BriteraForms : BaseActivity
    {
        private View _content;
        private static Fragment PageFragment;

        public static Core.Pages.Form FormsItem;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SimpleContent);
            _content = GetContentView();

            Xamarin.Forms.MessagingCenter.Subscribe<Core.Pages.Form>(this, "load", LoadDetail);

            InitializeHeaderTitle(false);

            // A missing extra gives 0. For example, id 5 leads to SetID(5), while a missing, 0 or
            // negative id skips SetID and the page keeps its default.
            var id = Intent.GetIntExtra("id", 0);

            Core.Pages.BriteraFormsPage c = new Core.Pages.BriteraFormsPage();
            if (id > 0)
            {
                c.SetID(id);
            }


            PageFragment = c.CreateSupportFragment(this);

            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frame_container, PageFragment).Commit();

            HideProgress();
        }

        private void LoadDetail(Core.Pages.Form item)
        {
            // The item is stored before starting BriteraFormsDetail, which reads
            // BriteraForms.FormsItem in OnCreate and closes itself when it is null.
            FormsItem = item;
            // Starting the activity only queues it, so BriteraFormsDetail's OnCreate runs later
            // and reads the field that was just set.
            StartActivity(new Intent(this, typeof(BriteraFormsDetail)));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Xamarin.Forms.MessagingCenter.Unsubscribe<Core.Pages.Form>(this, "load");
        }
    }

    [Activity(Label = "Menu BriteraForms", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    [XamarinForms(Init = true)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    [Security(Level = AccessLevel.Patient)]
    public class BriteraFormsDetail : BaseActivity
    {
        private View _content;
        private static Fragment frag;
        private string formID;
        private string formTitle;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SimpleContent);
            _content = GetContentView();
            _content.SetBackgroundColor(Core.AppConfig.Current.GetContentBgColorRGB());

            InitializeHeaderTitle(false);

            // Guards the case where the activity is opened without a selected form, and finishes
            // before SetHeaderTitle can dereference a null item.
            if (BriteraForms.FormsItem == null)
            {
                this.Finish();
                return;
            }

            // The header shows the selected form's Title.
            this.SetHeaderTitle(BriteraForms.FormsItem.Title);


            // The form is handed to the page through its constructor, while FAQDetail uses a
            // BindingContext instead.
            Core.Pages.BriteraFormPage c = new Core.Pages.BriteraFormPage(BriteraForms.FormsItem);

            frag = c.CreateSupportFragment(this);

            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frame_container, frag).Commit();

            HideProgress();
        }
    }


}
