// Stand-in for the Syncfusion.Licensing and SfPdfViewer packages (Android-only, no registry serves
// them): no licence key validates; the viewer reads the PDF with PdfPig and shows an unlicensed notice.
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using UglyToad.PdfPig;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        // Nothing here makes or checks a key, so none is ever valid.
        internal static bool IsLicensed
        {
            get { return false; }
        }

        /// <summary>
        /// Empty in this stub, so the key is dropped; the Syncfusion package registers it for its
        /// controls to check.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

namespace Syncfusion.SfPdfViewer.Android
{
    public class SfPdfViewer : View
    {
        const int TextLength = 80;
        string shown = "no document";

        public SfPdfViewer(Context context) : base(context)
        {
        }

        public SfPdfViewer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Only the words of page 1 go into a line of text here; the Syncfusion viewer renders the
        /// PDF's pages.
        /// </summary>
        public void LoadDocument(Stream stream)
        {
            if (stream == null)
            {
                shown = "no document";
                return;
            }
            try
            {
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                using (var document = PdfDocument.Open(buffer.ToArray()))
                {
                    var words = document.NumberOfPages > 0
                        ? string.Join(" ", document.GetPage(1).GetWords().Select(w => w.Text))
                        : string.Empty;
                    if (words.Length > TextLength)
                    {
                        words = words.Substring(0, TextLength) + "...";
                    }
                    shown = "pages: " + document.NumberOfPages + "; page 1: \"" + words + "\"";
                }
            }
            catch (Exception ex)
            {
                shown = "cannot open the document: " + ex.Message;
            }
        }

        public override string Describe()
        {
            var notice = Syncfusion.Licensing.SyncfusionLicenseProvider.IsLicensed
                ? string.Empty
                : "Unlicensed: no valid licence key registered; ";
            return notice + shown;
        }
    }
}
