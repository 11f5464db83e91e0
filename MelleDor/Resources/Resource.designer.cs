#pragma warning disable 1591
//------------------------------------------------------------------------------
// Resource ids of the app, kept by hand like Xamarin's committed Resource.designer.cs.
// Every Resource.<Kind>.<name> that the code in MelleDor/src names
// is here; the files under Resources/ carry the same names (layout/<name>.xml,
// drawable/<name>.png, values/*.xml ...). Values follow aapt's ranges for an app package.
//------------------------------------------------------------------------------

namespace MelleDor
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Animation
		{
			public const int fade_in = 0x7f010000;
			public const int fade_out = 0x7f010001;
			public const int flipin_reverse = 0x7f010002;
			public const int flipout_reverse = 0x7f010003;
			public const int flipper_next_in = 0x7f010004;
			public const int flipper_next_out = 0x7f010005;
			public const int form_fade_in = 0x7f010006;
			public const int form_fade_out = 0x7f010007;
			public const int infromright = 0x7f010008;
			public const int outtoleft = 0x7f010009;
			public const int push_left_in = 0x7f01000a;
			public const int push_left_out = 0x7f01000b;
			public const int slide_in_left = 0x7f01000c;
			public const int slide_in_right = 0x7f01000d;
			public const int slide_left_in = 0x7f01000e;
			public const int slide_left_out = 0x7f01000f;
			public const int slide_out_left = 0x7f010010;
			public const int slide_out_right = 0x7f010011;
			public const int slide_right_in = 0x7f010012;
			public const int slide_right_out = 0x7f010013;
		}

		public partial class Color
		{
			public const int listItemBackground1 = 0x7f060000;
			public const int listSeparator = 0x7f060001;
			public const int lv_divider = 0x7f060002;
			public const int menu_background = 0x7f060003;
			public const int menu_error_background = 0x7f060004;
		}

		public partial class Drawable
		{
			public const int account_practice = 0x7f080000;
			public const int AppLogo = 0x7f080001;
			public const int appointment_add_button = 0x7f080002;
			public const int btn_back = 0x7f080003;
			public const int btn_menu = 0x7f080004;
			public const int button3 = 0x7f080005;
			public const int divider = 0x7f080006;
			public const int dot_empty = 0x7f080007;
			public const int dot_full = 0x7f080008;
			public const int faq_icon = 0x7f080009;
			public const int horizontal_divider_grey = 0x7f08000a;
			public const int housewhite = 0x7f08000b;
			public const int ic_afspraken_blue = 0x7f08000c;
			public const int ic_afspraken_blue_0 = 0x7f08000d;
			public const int ic_afspraken_blue_2 = 0x7f08000e;
			public const int ic_afspraken_blue_3 = 0x7f08000f;
			public const int ic_afspraken_white_0 = 0x7f080010;
			public const int ic_afspraken_white_2 = 0x7f080011;
			public const int ic_afspraken_white_3 = 0x7f080012;
			public const int ic_contact_blue = 0x7f080013;
			public const int ic_disclosure_icon = 0x7f080014;
			public const int ic_locatie_blue = 0x7f080015;
			public const int ic_lock_open = 0x7f080016;
			public const int ic_menu_options = 0x7f080017;
			public const int ic_persoon_blue = 0x7f080018;
			public const int ic_reminder_white = 0x7f080019;
			public const int ic_tijd_white = 0x7f08001a;
			public const int icError = 0x7f08001b;
			public const int icInfo = 0x7f08001c;
			public const int icon = 0x7f08001d;
			public const int icon_dialog = 0x7f08001e;
			public const int icon_help = 0x7f08001f;
			public const int icWarning = 0x7f080020;
			public const int ListDivider = 0x7f080021;
			public const int logo = 0x7f080022;
			public const int logo_m2m = 0x7f080023;
			public const int maps_marker = 0x7f080024;
			public const int menu_icon = 0x7f080025;
			public const int menu_switch = 0x7f080026;
			public const int myfysio_btn_nomal = 0x7f080027;
			public const int round_accent = 0x7f080028;
			public const int rounded_white = 0x7f080029;
			public const int Selector = 0x7f08002a;
			public const int tab_container = 0x7f08002b;
			public const int tab_container_active = 0x7f08002c;
			public const int tab_container_left = 0x7f08002d;
			public const int tab_container_left_active = 0x7f08002e;
			public const int tab_container_right = 0x7f08002f;
			public const int tab_container_right_active = 0x7f080030;
			public const int transparent = 0x7f080031;
			public const int velredor = 0x7f080032;
		}

		public partial class Id
		{
			public const int acceptTermsBtn = 0x7f0b0000;
			public const int account_list = 0x7f0b0001;
			public const int account_name = 0x7f0b0002;
			public const int account_profile_image = 0x7f0b0003;
			public const int account_profile_name = 0x7f0b0004;
			public const int account_program_name = 0x7f0b0005;
			public const int accountName = 0x7f0b0006;
			public const int action_annuleren = 0x7f0b0007;
			public const int action_landline = 0x7f0b0008;
			public const int action_mobile = 0x7f0b0009;
			public const int activateDate = 0x7f0b000a;
			public const int activatePhonenumber = 0x7f0b000b;
			public const int activity_settings = 0x7f0b000c;
			public const int admin_remind_videocall_account = 0x7f0b000d;
			public const int appointment_location = 0x7f0b000e;
			public const int appointment_room = 0x7f0b000f;
			public const int banner = 0x7f0b0010;
			public const int banner_j2m = 0x7f0b0011;
			public const int bar = 0x7f0b0012;
			public const int birthday = 0x7f0b0013;
			public const int btn_call = 0x7f0b0014;
			public const int btn_disclaimer = 0x7f0b0015;
			public const int btn_new_account = 0x7f0b0016;
			public const int btnActivityRemViaApp = 0x7f0b0017;
			public const int btnCancel = 0x7f0b0018;
			public const int btnChart = 0x7f0b0019;
			public const int btnDepartRemViaApp = 0x7f0b001a;
			public const int btnExerciseRemViaApp = 0x7f0b001b;
			public const int btnLogin = 0x7f0b001c;
			public const int btnMsg = 0x7f0b001d;
			public const int btnOk = 0x7f0b001e;
			public const int btnRemViaApp = 0x7f0b001f;
			public const int btnRemViaEmail = 0x7f0b0020;
			public const int btnRemViaSMS = 0x7f0b0021;
			public const int btnSave = 0x7f0b0022;
			public const int btnSendMessage = 0x7f0b0023;
			public const int btnTable = 0x7f0b0024;
			public const int button0 = 0x7f0b0025;
			public const int button1 = 0x7f0b0026;
			public const int button2 = 0x7f0b0027;
			public const int button3 = 0x7f0b0028;
			public const int button4 = 0x7f0b0029;
			public const int button5 = 0x7f0b002a;
			public const int button6 = 0x7f0b002b;
			public const int button7 = 0x7f0b002c;
			public const int button8 = 0x7f0b002d;
			public const int button9 = 0x7f0b002e;
			public const int button_back = 0x7f0b002f;
			public const int button_request = 0x7f0b0030;
			public const int buttonBackspace = 0x7f0b0031;
			public const int buttonClose = 0x7f0b0032;
			public const int callIcon = 0x7f0b0033;
			public const int cancelMail = 0x7f0b0034;
			public const int caption = 0x7f0b0035;
			public const int coachMsgDate = 0x7f0b0036;
			public const int coachMsgMessage = 0x7f0b0037;
			public const int container_notification = 0x7f0b0038;
			public const int Content = 0x7f0b0039;
			public const int content = 0x7f0b003a;
			public const int currentDate = 0x7f0b003b;
			public const int date_display = 0x7f0b003c;
			public const int dateNext = 0x7f0b003d;
			public const int datePrevious = 0x7f0b003e;
			public const int day = 0x7f0b003f;
			public const int declineTermsBtn = 0x7f0b0040;
			public const int econsult_notification_settings_title = 0x7f0b0041;
			public const int editPhotoTitle = 0x7f0b0042;
			public const int editText1 = 0x7f0b0043;
			public const int editText2 = 0x7f0b0044;
			public const int editText3 = 0x7f0b0045;
			public const int editTextMsg = 0x7f0b0046;
			public const int email = 0x7f0b0047;
			public const int employeeImage = 0x7f0b0048;
			public const int enterPinView1 = 0x7f0b0049;
			public const int enterPinView2 = 0x7f0b004a;
			public const int exercise_settings = 0x7f0b004b;
			public const int flipper = 0x7f0b004c;
			public const int flipper1 = 0x7f0b004d;
			public const int footer = 0x7f0b004e;
			public const int frame_container = 0x7f0b004f;
			public const int genericitem_header = 0x7f0b0050;
			public const int genericitem_icon = 0x7f0b0051;
			public const int genericListView = 0x7f0b0052;
			public const int generiocitem_audio = 0x7f0b0053;
			public const int generiocitem_image = 0x7f0b0054;
			public const int generiocitem_line1 = 0x7f0b0055;
			public const int generiocitem_line2 = 0x7f0b0056;
			public const int generiocitem_time = 0x7f0b0057;
			public const int generiocitem_view = 0x7f0b0058;
			public const int goBackBtn = 0x7f0b0059;
			public const int header = 0x7f0b005a;
			public const int HeaderFaqButton = 0x7f0b005b;
			public const int headerResult = 0x7f0b005c;
			public const int HeaderSecondaryNavigationButton = 0x7f0b005d;
			public const int HeaderStub = 0x7f0b005e;
			public const int IconContact = 0x7f0b005f;
			public const int image_view_icon_location = 0x7f0b0060;
			public const int image_view_icon_reschedule_appointment = 0x7f0b0061;
			public const int imageView1 = 0x7f0b0062;
			public const int imageView_practitioner = 0x7f0b0063;
			public const int imageView_practitionerIcon = 0x7f0b0064;
			public const int imageview_reminderIcon = 0x7f0b0065;
			public const int imageview_timeIcon = 0x7f0b0066;
			public const int ImageViewApp = 0x7f0b0067;
			public const int imageviewFirstArrow = 0x7f0b0068;
			public const int ImageViewHeader = 0x7f0b0069;
			public const int ImageViewHeaderIcon = 0x7f0b006a;
			public const int imageViewPracticeLogo = 0x7f0b006b;
			public const int imageviewSecondArrow = 0x7f0b006c;
			public const int inner_content = 0x7f0b006d;
			public const int innerContent = 0x7f0b006e;
			public const int introduction_filler = 0x7f0b006f;
			public const int introduction_title = 0x7f0b0070;
			public const int itemDate = 0x7f0b0071;
			public const int layout_custom = 0x7f0b0072;
			public const int layout_move_appointment = 0x7f0b0073;
			public const int layout_move_appointment_text = 0x7f0b0074;
			public const int layout_move_or_reschedule_appointment = 0x7f0b0075;
			public const int lbl_birthdate = 0x7f0b0076;
			public const int line2Row = 0x7f0b0077;
			public const int linearLayoutAccount = 0x7f0b0078;
			public const int linearLayoutClientSetings = 0x7f0b0079;
			public const int LinearLayoutContent = 0x7f0b007a;
			public const int linearLayoutInvalidate = 0x7f0b007b;
			public const int linearLayoutNotificationSettings = 0x7f0b007c;
			public const int linearLayoutPractitionerSettings = 0x7f0b007d;
			public const int linearLayoutRemoveCache = 0x7f0b007e;
			public const int linearLayoutSecondNotificationSettings = 0x7f0b007f;
			public const int linearLayoutTerms = 0x7f0b0080;
			public const int linearLayoutTest = 0x7f0b0081;
			public const int listIcon = 0x7f0b0082;
			public const int loc_line1 = 0x7f0b0083;
			public const int loc_line2 = 0x7f0b0084;
			public const int locationstitle = 0x7f0b0085;
			public const int login = 0x7f0b0086;
			public const int logo = 0x7f0b0087;
			public const int lost = 0x7f0b0088;
			public const int lstNews = 0x7f0b0089;
			public const int lvlayoutRefreshll = 0x7f0b008a;
			public const int mainview = 0x7f0b008b;
			public const int map = 0x7f0b008c;
			public const int menu = 0x7f0b008d;
			public const int menu_button = 0x7f0b008e;
			public const int menu_icon = 0x7f0b008f;
			public const int menu_item_icon = 0x7f0b0090;
			public const int menu_item_title = 0x7f0b0091;
			public const int menu_title = 0x7f0b0092;
			public const int MenuFooter = 0x7f0b0093;
			public const int MenuList = 0x7f0b0094;
			public const int MenuListHeaderImage = 0x7f0b0095;
			public const int MenuListHeaderSwitchAccount = 0x7f0b0096;
			public const int MenuListHeaderText = 0x7f0b0097;
			public const int message_code = 0x7f0b0098;
			public const int mobileNumber = 0x7f0b0099;
			public const int mobileNumber_input = 0x7f0b009a;
			public const int month = 0x7f0b009b;
			public const int myImage = 0x7f0b009c;
			public const int nameFormat = 0x7f0b009d;
			public const int nameFormatBg = 0x7f0b009e;
			public const int nameFormatIsInformal = 0x7f0b009f;
			public const int nameFormatTitle = 0x7f0b00a0;
			public const int nav_host_document_scan = 0x7f0b00a1;
			public const int newsItemBody = 0x7f0b00a2;
			public const int newsItemDate = 0x7f0b00a3;
			public const int newsItemImage = 0x7f0b00a4;
			public const int newsItemTime = 0x7f0b00a5;
			public const int next = 0x7f0b00a6;
			public const int nextBtn = 0x7f0b00a7;
			public const int no_settings_error = 0x7f0b00a8;
			public const int noSettingsView = 0x7f0b00a9;
			public const int notification_button = 0x7f0b00aa;
			public const int notification_leave_reminder_time = 0x7f0b00ab;
			public const int notification_row_layout = 0x7f0b00ac;
			public const int notification_settings_ws_link = 0x7f0b00ad;
			public const int notification_title_activity = 0x7f0b00ae;
			public const int notification_title_appointment = 0x7f0b00af;
			public const int notification_title_departure = 0x7f0b00b0;
			public const int notification_title_exercise = 0x7f0b00b1;
			public const int notification_title_tweets = 0x7f0b00b2;
			public const int okMail = 0x7f0b00b3;
			public const int opening_hours = 0x7f0b00b4;
			public const int openingHoursLabel = 0x7f0b00b5;
			public const int page_container = 0x7f0b00b6;
			public const int pass_input1 = 0x7f0b00b7;
			public const int pass_input2 = 0x7f0b00b8;
			public const int pass_input3 = 0x7f0b00b9;
			public const int pass_input4 = 0x7f0b00ba;
			public const int passwordLabel2 = 0x7f0b00bb;
			public const int patientMobilePhone = 0x7f0b00bc;
			public const int patientPhone = 0x7f0b00bd;
			public const int photoBox = 0x7f0b00be;
			public const int pincode_end_btn_login = 0x7f0b00bf;
			public const int pincode_end_btn_request = 0x7f0b00c0;
			public const int pincode_enter_form1 = 0x7f0b00c1;
			public const int pincode_enter_pinform_caption = 0x7f0b00c2;
			public const int pincode_enter_pinform_lostpin = 0x7f0b00c3;
			public const int pincode_enter_pinform_password1 = 0x7f0b00c4;
			public const int pincode_enter_pinform_password2 = 0x7f0b00c5;
			public const int pincode_enter_pinform_password3 = 0x7f0b00c6;
			public const int pincode_enter_pinform_password4 = 0x7f0b00c7;
			public const int pincode_flipper = 0x7f0b00c8;
			public const int pincode_keypad_0 = 0x7f0b00c9;
			public const int pincode_keypad_1 = 0x7f0b00ca;
			public const int pincode_keypad_2 = 0x7f0b00cb;
			public const int pincode_keypad_3 = 0x7f0b00cc;
			public const int pincode_keypad_4 = 0x7f0b00cd;
			public const int pincode_keypad_5 = 0x7f0b00ce;
			public const int pincode_keypad_6 = 0x7f0b00cf;
			public const int pincode_keypad_7 = 0x7f0b00d0;
			public const int pincode_keypad_8 = 0x7f0b00d1;
			public const int pincode_keypad_9 = 0x7f0b00d2;
			public const int pincode_keypad_delete = 0x7f0b00d3;
			public const int pincode_lost_header = 0x7f0b00d4;
			public const int pincodelost_btn_request = 0x7f0b00d5;
			public const int practice = 0x7f0b00d6;
			public const int practice_image = 0x7f0b00d7;
			public const int practitioner_agenda = 0x7f0b00d8;
			public const int PractitionerAppointment_Address = 0x7f0b00d9;
			public const int PractitionerAppointment_AppointmentDate = 0x7f0b00da;
			public const int PractitionerAppointment_AppointmentDuration = 0x7f0b00db;
			public const int PractitionerAppointment_AppointmentRoom = 0x7f0b00dc;
			public const int PractitionerAppointment_AppointmentTime = 0x7f0b00dd;
			public const int PractitionerAppointment_AppointmentType = 0x7f0b00de;
			public const int PractitionerAppointment_PatientName = 0x7f0b00df;
			public const int PractitionerAppointment_ScrollView = 0x7f0b00e0;
			public const int practitionerListContainer1 = 0x7f0b00e1;
			public const int practitionerListContainer2 = 0x7f0b00e2;
			public const int profile_image = 0x7f0b00e3;
			public const int profile_name = 0x7f0b00e4;
			public const int profile_name_top = 0x7f0b00e5;
			public const int program_name = 0x7f0b00e6;
			public const int programResultFlipper = 0x7f0b00e7;
			public const int progressBar = 0x7f0b00e8;
			public const int progressBarRemoveCache = 0x7f0b00e9;
			public const int progressBarTestNotifications = 0x7f0b00ea;
			public const int push_declined_text = 0x7f0b00eb;
			public const int q1_icon = 0x7f0b00ec;
			public const int q1HeaderTable = 0x7f0b00ed;
			public const int q2_icon = 0x7f0b00ee;
			public const int q2HeaderTable = 0x7f0b00ef;
			public const int question1 = 0x7f0b00f0;
			public const int question2 = 0x7f0b00f1;
			public const int reminder_never = 0x7f0b00f2;
			public const int requestVerificationCode = 0x7f0b00f3;
			public const int resultTable = 0x7f0b00f4;
			public const int right_container = 0x7f0b00f5;
			public const int root_content = 0x7f0b00f6;
			public const int rootview = 0x7f0b00f7;
			public const int row_address = 0x7f0b00f8;
			public const int row_email = 0x7f0b00f9;
			public const int row_phone = 0x7f0b00fa;
			public const int row_pract_app_map = 0x7f0b00fb;
			public const int row_practice = 0x7f0b00fc;
			public const int row_website = 0x7f0b00fd;
			public const int row_whatsapp = 0x7f0b00fe;
			public const int saveButton = 0x7f0b00ff;
			public const int scroll = 0x7f0b0100;
			public const int section1Description = 0x7f0b0101;
			public const int section1Label = 0x7f0b0102;
			public const int section2Label = 0x7f0b0103;
			public const int settings_list = 0x7f0b0104;
			public const int settings_save = 0x7f0b0105;
			public const int settingsView = 0x7f0b0106;
			public const int sliding_layout = 0x7f0b0107;
			public const int start_video_call = 0x7f0b0109;
			public const int subtitle_bsn_description = 0x7f0b010a;
			public const int subtitle_bsn_input = 0x7f0b010b;
			public const int subtitle_bsn_title = 0x7f0b010c;
			public const int subtitle_main = 0x7f0b010d;
			public const int subtitle_mobile_description = 0x7f0b010e;
			public const int subtitle_mobile_input = 0x7f0b010f;
			public const int subtitle_mobile_title = 0x7f0b0110;
			public const int teamName = 0x7f0b0111;
			public const int termView = 0x7f0b0112;
			public const int text_address = 0x7f0b0113;
			public const int text_address_Layout = 0x7f0b0114;
			public const int textBlock = 0x7f0b0115;
			public const int textView1 = 0x7f0b0116;
			public const int textView1_top = 0x7f0b0117;
			public const int textView2 = 0x7f0b0118;
			public const int textView2_top = 0x7f0b0119;
			public const int textView3 = 0x7f0b011a;
			public const int textView4 = 0x7f0b011b;
			public const int textView6 = 0x7f0b011c;
			public const int textview_appointment_move = 0x7f0b011d;
			public const int textview_appointment_move_text = 0x7f0b011e;
			public const int textview_client_phone = 0x7f0b011f;
			public const int textview_day = 0x7f0b0120;
			public const int textview_depart_message = 0x7f0b0121;
			public const int textview_duration = 0x7f0b0122;
			public const int textview_name = 0x7f0b0123;
			public const int textview_reminder = 0x7f0b0124;
			public const int textview_timeSpan = 0x7f0b0125;
			public const int textViewEmployeeTitle = 0x7f0b0126;
			public const int textViewHeaderEmployee = 0x7f0b0127;
			public const int textViewHeaderNotifications = 0x7f0b0128;
			public const int textViewHeaderOther = 0x7f0b0129;
			public const int TextViewHeaderPractice = 0x7f0b012a;
			public const int textViewHeaderUsers = 0x7f0b012b;
			public const int textViewInvalidateLabel = 0x7f0b012c;
			public const int TextViewLocationsHeader = 0x7f0b012d;
			public const int textViewNotificationTitle = 0x7f0b012e;
			public const int textViewPushTestResult = 0x7f0b012f;
			public const int textViewQuestion = 0x7f0b0130;
			public const int textViewRefreshResult = 0x7f0b0131;
			public const int textViewTitelECTS = 0x7f0b0132;
			public const int textViewTitelTestNotifications = 0x7f0b0133;
			public const int textViewTitleRefresh = 0x7f0b0134;
			public const int textViewTitleTerms = 0x7f0b0135;
			public const int textViewUserActive = 0x7f0b0136;
			public const int textViewUsername = 0x7f0b0137;
			public const int textViewVersion = 0x7f0b0138;
			public const int title = 0x7f0b0139;
			public const int toast_check = 0x7f0b013a;
			public const int toast_text = 0x7f0b013b;
			public const int tv_address = 0x7f0b013c;
			public const int tv_contact_label = 0x7f0b013d;
			public const int tv_email = 0x7f0b013e;
			public const int tv_label_address = 0x7f0b013f;
			public const int tv_label_email = 0x7f0b0140;
			public const int tv_label_phone = 0x7f0b0141;
			public const int tv_label_website = 0x7f0b0142;
			public const int tv_label_whatsapp = 0x7f0b0143;
			public const int tv_location_name = 0x7f0b0144;
			public const int tv_locationinfo_label = 0x7f0b0145;
			public const int tv_phone = 0x7f0b0146;
			public const int tv_practice_name = 0x7f0b0147;
			public const int tv_website = 0x7f0b0148;
			public const int tv_whatsapp = 0x7f0b0149;
			public const int tvDateHeader = 0x7f0b014a;
			public const int tvDurationHeader = 0x7f0b014b;
			public const int tvTimeHeader = 0x7f0b014c;
			public const int tweet_settings = 0x7f0b014d;
			public const int tweetBtnRemViaApp = 0x7f0b014e;
			public const int txtSearch = 0x7f0b014f;
			public const int txtValue = 0x7f0b0150;
			public const int verification_code_label = 0x7f0b0151;
			public const int verificationCode = 0x7f0b0152;
			public const int verificationCodeHelp = 0x7f0b0153;
			public const int view_login_lblterms = 0x7f0b0154;
			public const int view_login_version = 0x7f0b0155;
			public const int viewFlipper = 0x7f0b0156;
			public const int viewFlipper1 = 0x7f0b0157;
			public const int webView = 0x7f0b0158;
			public const int webView1 = 0x7f0b0159;
			public const int WebViewHtmlContent = 0x7f0b015a;
			public const int year = 0x7f0b015b;
			public const int video_status = 0x7f0b015c;
			public const int video_view = 0x7f0b015d;
			public const int video_hangup = 0x7f0b015e;
		}

		public partial class Layout
		{
			public const int account_home = 0x7f0d0000;
			public const int Account_Profile = 0x7f0d0001;
			public const int alert_notification_action = 0x7f0d0002;
			public const int alternative_date = 0x7f0d0003;
			public const int appointment_activity = 0x7f0d0004;
			public const int contactsitemview = 0x7f0d0005;
			public const int Content_Accounts = 0x7f0d0006;
			public const int Content_Appointments = 0x7f0d0007;
			public const int dialog_persons = 0x7f0d0008;
			public const int document_scan = 0x7f0d0009;
			public const int eexercise_about = 0x7f0d000a;
			public const int exercise_results = 0x7f0d000b;
			public const int FragmentLocationDetails = 0x7f0d000c;
			public const int LayoutAboutApp = 0x7f0d000d;
			public const int LayoutContactLocations = 0x7f0d000e;
			public const int LayoutPracticeAbout = 0x7f0d000f;
			public const int locationview = 0x7f0d0010;
			public const int login = 0x7f0d0011;
			public const int login_verification_request_email = 0x7f0d0012;
			public const int login_with_email = 0x7f0d0013;
			public const int lvlayoutRefresh = 0x7f0d0014;
			public const int menu_list_main = 0x7f0d0015;
			public const int menu_main = 0x7f0d0016;
			public const int menu_main_header = 0x7f0d0017;
			public const int menu_main_item_divider = 0x7f0d0018;
			public const int menu_main_item_item = 0x7f0d0019;
			public const int menu_main_item_separator = 0x7f0d001a;
			public const int news = 0x7f0d001b;
			public const int newsitemview = 0x7f0d001c;
			public const int notification_settings = 0x7f0d001d;
			public const int notification_settings_departure_dialog = 0x7f0d001e;
			public const int pincode_enter = 0x7f0d001f;
			public const int pincode_lost_mobile_email = 0x7f0d0020;
			public const int pincodelost = 0x7f0d0021;
			public const int PincodeSet = 0x7f0d0022;
			public const int PractitionerAppointment = 0x7f0d0023;
			public const int practitionerappointments = 0x7f0d0024;
			public const int program_web_layout = 0x7f0d0025;
			public const int ProgramResultView = 0x7f0d0026;
			public const int progress = 0x7f0d0027;
			public const int PushOptIn = 0x7f0d0028;
			public const int RequestVerificationCode = 0x7f0d0029;
			public const int practitioner_settings = 0x7f0d002a;
			public const int settings = 0x7f0d002b;
			public const int SimpleContent = 0x7f0d002c;
			public const int SlidingMenuTemplate = 0x7f0d002d;
			public const int Terms = 0x7f0d002e;
			public const int toast = 0x7f0d002f;
			public const int UnlockApp = 0x7f0d0030;
			public const int view_menu_divider = 0x7f0d0031;
			public const int view_menu_item = 0x7f0d0032;
			public const int view_menu_separator = 0x7f0d0033;
			public const int video_call = 0x7f0d0034;
		}

		public partial class Mipmap
		{
			public const int pic_dot_clear = 0x7f0e0000;
			public const int pic_dot_dark = 0x7f0e0001;
		}

		public partial class Raw
		{
			public const int nld = 0x7f110000;
			public const int pushsound = 0x7f110001;
		}

		public partial class String
		{
			public const int ActivityTerms = 0x7f120000;
			public const int app_error = 0x7f120001;
			public const int AppName = 0x7f120002;
			public const int BirthDateError = 0x7f120003;
			public const int changesettings_verificationfail = 0x7f120004;
			public const int CONST_UNKNOWN_ERROR = 0x7f120005;
			public const int ERROR_PHOTOS_OUTOFMEM = 0x7f120006;
			public const int exception_out_of_memory = 0x7f120007;
			public const int GettingData = 0x7f120008;
			public const int PleaseWait = 0x7f120009;
			public const int practitioner_agenda = 0x7f12000a;
			public const int practitioner_agenda_from = 0x7f12000b;
			public const int SAVE_PRAC_SETT_FAIL = 0x7f12000c;
			public const int SETTINGS_SAVED = 0x7f12000d;
			public const int SYNC_SAVING_SETTINGS = 0x7f12000e;
			public const int unlock_app_hintText = 0x7f12000f;
			public const int unlockapp_validation_message = 0x7f120010;
		}

		public partial class Style
		{
			public const int DateDialog = 0x7f130000;
			public const int Theme_Dialog_TranslucentFlat = 0x7f130001;
			public const int Theme_MyTheme = 0x7f130002;
			public const int ThemeOverlay_Custom_DatePicker = 0x7f130003;
		}
	}
}

namespace LorroTiaLocalization
{
	// The library's ids are the app's ids of the same name, as Xamarin's UpdateIdValues sets them.
	public partial class Resource
	{
		public partial class String
		{
			public const int changesettings_verificationfail = global::MelleDor.Resource.String.changesettings_verificationfail;
		}
	}
}
