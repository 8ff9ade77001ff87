/*
 * Starts the capture application: Main sets the thread culture from the first argument (en-GB
 * otherwise) and loads window info strings. Those strings come from an XML path given as the
 * second argument, on a background thread, or from built-in data. Main then fills
 * TranslatedStrings from localized resources and runs the Capture form. TranslatedStrings holds UI
 * labels as static fields that start with English defaults and are replaced by resource values
 * once LoadTranslations runs.
 */
using System;
using System.Text;
using System.Windows.Forms;
using VelvaZo.MWCommunication;
using VelvaZo.Properties;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Globalization;
using VelvaZo.WindowHandler;
using System.Drawing;

namespace VelvaZo
{
    public class TranslatedStrings
    {
        public static string To_Branch = "To branch:";
        public static string Cancel = "Cancel";
        public static string Keywords = "Keywords";
        public static string Image = "Image";
        public static string Preview = "Preview";
        public static string Save = "Save";
        public static string Stop = "Stop";
        public static string Text = "Text";
        public static string Title = "Title";
        public static string Url = "Url";

        public static string Capture = "Capture";
        public static string Capture_Text_Title = "Capture Text";
        public static string Capture_Text_btn = "Capture Text";
        public static string Capture_Image_Title = "Capture Image";

        public static string Capture_Image_Description = "Capture image by dragging the cursor around the area you want to capture";
        public static string Select_the_text_you_want_to_capture = "Select the text you want to\r\ncopy and press \"Capture Text\"";
        public static string Set_as_branch_picture = "Set as branch picture";
        public static string Set_as_branch_attachment = "Set as branch attachment";
        public static string Captured_image_XX = "Captured_image_XX";

        /// <summary>
        /// Overwrites each English default with the resource for the current UI culture; GetString
        /// with no culture argument uses CurrentUICulture, so Main must set the culture first. A
        /// key missing from the resources yields null, which replaces the default.
        /// </summary>
        public static void LoadTranslations()
        {
            // Resources are looked up in the assembly that contains the Capture form, under the
            // WinFormStrings base name.
            var StringsSource = new ResourceManager("VelvaZo.Localization.WinFormStrings", typeof(global::VelvaZo.Capture).Assembly);
            To_Branch = StringsSource.GetString("To_Branch");
            Cancel = StringsSource.GetString("Cancel");
            Keywords = StringsSource.GetString("Keywords");
            Image = StringsSource.GetString("Image");
            Preview = StringsSource.GetString("Preview");
            Save = StringsSource.GetString("Save");
            Stop = StringsSource.GetString("Stop");
            // Text is read through the WinFormStrings class property rather than the
            // ResourceManager created above.
            Text = global::VelvaZo.Localization.WinFormStrings.Text;
            Title = StringsSource.GetString("Title");
            Url = StringsSource.GetString("Url");
            Capture = StringsSource.GetString("Capture");
            Capture_Text_Title = StringsSource.GetString("Capture_Text_Title");
            Capture_Image_Title = StringsSource.GetString("Capture_Image_Title");
            Capture_Image_Description = StringsSource.GetString("Capture_Image_Description");
            Capture_Text_btn = StringsSource.GetString("Capture_Text_btn");
            Select_the_text_you_want_to_capture = StringsSource.GetString("Select_the_text_you_want_to_capture");
            Set_as_branch_attachment = StringsSource.GetString("Set_as_branch_attachment");
            Set_as_branch_picture = StringsSource.GetString("Set_as_branch_picture");
            Captured_image_XX = StringsSource.GetString("Captured_image_XX");
        }
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Default culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-GB");

            // Set proper culture
            if (args.Length > 0)
            {
                // An unknown culture name in args[0] makes the CultureInfo constructor throw,
                // ending startup before any window appears. For example, the argument "de-DE" sets
                // both cultures to German (Germany).
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(args[0]);
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(args[0]);
            }

            // Load window info strings from the given XML file, else use the built-in ones.
            if (args.Length > 1)
            {
                InfoStrHandler.xmldatapath = args[1];
                // Main does not wait for this thread, so LoadTranslations and the Capture form
                // start while the XML is still loading.
                Thread thread = new Thread(InfoStrHandler.LoadInfostringFromXML);
                thread.Start();

            }
            else
            {
                InfoStrHandler.AddStrings();
            }

            // Runs after the culture is set so that the translated strings match it.
            TranslatedStrings.LoadTranslations();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks, pumping messages, until the Capture form closes.
            Application.Run(new Capture());
        }
    }
}
