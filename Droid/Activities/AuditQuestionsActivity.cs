using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AuditApp.Droid.Helpers;
using Droid.Helpers;
using Droid.Models;
using Droid.Repositories;
using Newtonsoft.Json;
using static AuditApp.Droid.Helpers.AmsModels;

namespace Droid.Activities
{
    /// <summary>
    /// Asks the questions of one audit group in order, each answered by the group's AnswerType
    /// with notes and an optional photo, then saves the answers into the operator's AuditTemp.
    /// </summary>
    [Activity(Label = "AuditQuestionsActivity")]
    public class AuditQuestionsActivity : Activity
    {
        /// <summary>
        /// One saved answer, as the audit screens upload it.
        /// </summary>
        public class TempList
        {
            public string AITEM { get; set; }
            public string Answer { get; set; }
            public string Notes { get; set; }
            public string ImageUrl { get; set; }
        }

        private DatabaseService db = new DatabaseService();
        private bool isDvla;
        private Audit audit;
        private AuditGroup group;
        private List<AuditGroupQuestion> questions;
        private List<TempList> answers = new List<TempList>();
        private TempList current;
        private int index;
        private string photoPath;

        private TextView txtQuestion;
        private Spinner spAnswer;
        private EditText txtAnswer;
        private EditText txtNotes;
        private ImageView imgPhoto;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AuditQuestions);

            isDvla = Intent.GetBooleanExtra("isDvla", false);
            // The audit is picked by the isDvla extra. First throws if the cached data lacks that
            // audit, or lacks the group named by AGROUP.
            audit = db.Get_CachData().Audits.First(x => x.AuditID == (isDvla ? "37" : "33"));
            group = audit.AuditGroups.First(x => x.AGROUP == Intent.GetStringExtra("AGROUP"));
            // Questions are shown in ascending Order, and index points into this list.
            questions = group.AuditGroupQuestions.OrderBy(x => x.Order).ToList();

            FindViewById<TextView>(Resource.Id.txtGroupHeading).Text = group.Heading;
            txtQuestion = FindViewById<TextView>(Resource.Id.txtQuestion);
            spAnswer = FindViewById<Spinner>(Resource.Id.spAnswer);
            txtAnswer = FindViewById<EditText>(Resource.Id.txtAnswer);
            txtNotes = FindViewById<EditText>(Resource.Id.txtNotes);
            imgPhoto = FindViewById<ImageView>(Resource.Id.imgPhoto);

            // The spinner gets its adapter even when hidden, because ShowQuestion calls
            // SetSelection on it for every group.
            spAnswer.Adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.CheckboxAnswer_array, Android.Resource.Layout.SimpleSpinnerItem);
            // Only CHECKBOX groups use the spinner; any other AnswerType uses the free-text box.
            if (group.AnswerType == "CHECKBOX")
            {
                txtAnswer.Visibility = ViewStates.Gone;
            }
            else
            {
                spAnswer.Visibility = ViewStates.Gone;
            }

            FindViewById<Button>(Resource.Id.btnPhoto).Click += (c, e) =>
            {
                var pictures = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
                // The photo file is named by the current question's AITEM plus ticks, so each take
                // is a new file.
                photoPath = System.IO.Path.Combine(pictures.AbsolutePath, current.AITEM + "_" + DateTime.Now.Ticks + ".jpg");
                Intent intent = new Intent(MediaStore.ActionImageCapture);
                intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(new Java.IO.File(photoPath)));
                StartActivityForResult(intent, 1);
            };

            FindViewById<Button>(Resource.Id.btnNext).Click += (c, e) =>
            {
                // The answer is read from whichever control OnCreate left visible, using the same
                // AnswerType test.
                current.Answer = group.AnswerType == "CHECKBOX" ? spAnswer.SelectedItem.ToString() : txtAnswer.Text;
                current.Notes = txtNotes.Text;
                answers.Add(current);
                // After the last answer index equals questions.Count, and Save runs instead of
                // showing another question.
                index++;
                if (index < questions.Count)
                {
                    ShowQuestion();
                }
                else
                {
                    Save();
                }
            };

            ShowQuestion();
        }

        private void ShowQuestion()
        {
            // Each question starts a fresh TempList, so a photo stays with the question it was
            // taken for.
            current = new TempList { AITEM = questions[index].AITEM };
            txtQuestion.Text = (index + 1) + "/" + questions.Count + ": " + questions[index].Question;
            txtAnswer.Text = "";
            txtNotes.Text = "";
            imgPhoto.SetImageResource(Resource.Drawable.emptyImg);
            spAnswer.SetSelection(0);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // On cancel ImageUrl keeps its earlier value, which is null if no photo was taken.
            if (resultCode == Result.Ok)
            {
                current.ImageUrl = photoPath;
                imgPhoto.SetImageBitmap(FileUpload.decodeSampledBitmapFromResource(photoPath, 100, 100));
            }
        }

        /// <summary>
        /// Replaces earlier answers to the same questions; once every group of the audit is
        /// answered the audit and the sub-contractor are marked as done.
        /// </summary>
        private void Save()
        {
            // This uses the same TempSubbyId lookup as GetAnswers, so the merge below reads the
            // AuditTemp it writes back.
            var subby = db.Get_SubContractor(LocalData.GetData("TempSubbyId"));
            var temp = db.Get_AuditTemp(subby.SubbyCode);
            // Earlier answers are kept except those whose AITEM was answered now, and the new ones
            // are appended. Example: saved {A, B} and new {B, C} give {A, C} with the new B in
            // place.
            var saved = GetAnswers().Where(x => !answers.Any(a => a.AITEM == x.AITEM)).Concat(answers).ToList();

            temp.SavedAuditQuestionsStr = JsonConvert.SerializeObject(saved);
            // The flags are only ever set with |=, never cleared, so a completed audit stays
            // completed.
            if (audit.AuditGroups.All(g => IsAnswered(g, saved)))
            {
                temp.isDVLA |= isDvla;
                temp.isHandS |= !isDvla;
                subby.isDVLACpl |= isDvla;
                subby.isHandS |= !isDvla;
                db.Update_Subcontractor(subby);
            }
            db.Update_AuditTemp(temp);

            StartActivity(isDvla ? typeof(DvlaAuditActivity) : typeof(HandSAuditActivity));
            Finish();
        }

        /// <summary>
        /// The answers saved for the sub-contractor that the audit screens last opened.
        /// </summary>
        public static List<TempList> GetAnswers()
        {
            var db = new DatabaseService();
            var temp = db.Get_AuditTemp(db.Get_SubContractor(LocalData.GetData("TempSubbyId")).SubbyCode);
            // A missing AuditTemp or a null string gives an empty list.
            return JsonConvert.DeserializeObject<List<TempList>>(temp?.SavedAuditQuestionsStr ?? "[]");
        }

        public static bool IsAnswered(AuditGroup group, List<TempList> answers)
        {
            // A group counts as answered when each of its questions has an answer with the same
            // AITEM. A group with no questions counts as answered.
            return group.AuditGroupQuestions.All(q => answers.Any(a => a.AITEM == q.AITEM));
        }
    }
}
