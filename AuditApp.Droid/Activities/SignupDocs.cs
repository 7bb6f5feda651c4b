using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Widget;
using AuditApp.Droid.CameraHelper;
using AuditApp.Droid.Helpers;
using AuditApp.Droid.Repositories;
using static AuditApp.Droid.Helpers.AmsModels;
using static AuditApp.Droid.Repositories.DbModels;

namespace AuditApp.Droid.Activities
{
    /// <summary>
    /// The documents of one stored sign-up in a grid; an empty one is filled with a photo from
    /// the device camera.
    /// </summary>
    [Activity(Label = "Sign-up documents")]
    public class SignupDocs : Activity
    {
        private DbSignups db = new DbSignups();
        private SignupHelper signup;
        private UploadSubContractorModel model;
        private GridView gvDocs;
        private CameraRequest captureRequest;
        private string captureDocumentationId;
        private string capturePath;
        private TaskCompletionSource<bool> captured;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SignupDocs);

            // The id comes as a string extra. Convert.ToInt32 gives 0 for null and throws on text
            // that is not a number.
            signup = db.Get_Signup_By_Id(Convert.ToInt32(Intent.GetStringExtra("id")));
            model = db.DeSerializeSignup(signup.SignupObj);
            // A sign-up with no documents yet takes the cached documentation types, so the grid
            // lists every type to be filled.
            if (model.Documents == null || model.Documents.Count == 0)
            {
                model.Documents = new global::Droid.Repositories.DatabaseService().Get_CachData().DocumentationTypes;
            }

            gvDocs = FindViewById<GridView>(Resource.Id.gvDocs);
            gvDocs.Adapter = new DocsAdapter(this, model.Documents);
        }

        /// <summary>
        /// Opens the camera for one document; the task ends when the photo is taken or cancelled.
        /// </summary>
        public Task<bool> Capture(CameraRequest request, string documentationId)
        {
            var folder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), request.PicturesDirectory);
            folder.Mkdirs();

            captureRequest = request;
            captureDocumentationId = documentationId;
            // The ticks make every capture a new file, so a retake never overwrites the photo the
            // document still points to. The old file is removed in OnActivityResult.
            capturePath = System.IO.Path.Combine(folder.AbsolutePath, request.ImageNamePrefix + documentationId + "_" + DateTime.Now.Ticks + ".jpg");
            // These fields carry one capture across the camera activity. A second call before the
            // result replaces them.
            captured = new TaskCompletionSource<bool>();

            Intent intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(new Java.IO.File(capturePath)));
            StartActivityForResult(intent, 1);

            return captured.Task;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // On cancel the document and its file are left as they were. The task still ends, with
            // false.
            if (resultCode == Result.Ok)
            {
                // The photo is kept at the requested size and quality in place of the camera's file.
                Bitmap bitmap = LocalVars.GetImageBitmapFromUrl(capturePath, captureRequest.ReqWidth, captureRequest.ReqHeight, captureRequest.CompressionQuality, true);
                using (var stream = File.Create(capturePath))
                {
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, captureRequest.CompressionQuality, stream);
                }

                var document = model.Documents.First(x => x.DocumentationID == captureDocumentationId);
                // The earlier photo is deleted only when it is a different file from the new one.
                if (!string.IsNullOrEmpty(document.ImagePath) && document.ImagePath != capturePath)
                {
                    File.Delete(document.ImagePath);
                }
                document.ImagePath = capturePath;
                UpdateAdapter();
            }
            // TrySetResult does not throw if the task already has a result.
            captured.TrySetResult(resultCode == Result.Ok);
        }

        /// <summary>
        /// Saves the documents into the stored sign-up and shows the grid again.
        /// </summary>
        public void UpdateAdapter()
        {
            signup.SignupObj = db.SerializeSignup(model);
            // IsDocuments is true once every mandatory ("Y") document has a photo. With no
            // mandatory documents, All gives true.
            signup.IsDocuments = model.Documents.Where(x => x.IsMandatory == "Y").All(x => !string.IsNullOrEmpty(x.ImagePath));
            db.Update_Signup(signup);

            gvDocs.Adapter = new DocsAdapter(this, model.Documents);
        }
    }
}
