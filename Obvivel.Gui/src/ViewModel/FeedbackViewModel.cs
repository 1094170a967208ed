/*
 * Backs a feedback form whose three ratings, source and comment text are bound properties, and
 * sends them as an email. The ratings are held as integers from 0 to 4 and each starts at 4.
 * Changing any rating, the source or the comments sets IsEnabled to true. The SaveFeedback command
 * builds a Feedback model, turns each rating into a text label, composes an HTML body, sends it
 * through EmailHelper and reports the outcome in a message box. IsForArchicad is copied from
 * Globals when the view model is constructed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Obvivel.Gui.Models;
using Obvivel.Gui.Utilities;
using System;
using System.Linq;
using System.Windows.Input;

namespace Obvivel.Gui.ViewModel
{
    public class FeedbackViewModel : ViewModelBase
    {
        #region Fields
        private string _source;
        private string _comments;
        private ICommand _saveFeedback;
        private bool _isEnabled;
        private bool _isForArchicad;
        /// <summary>
        /// Ratings start at 4, the top of the range ConvertToStringRating accepts, so a rating left
        /// untouched is reported as "Extremely well".
        /// </summary>
        private int _needs = 4;
        private int _ease = 4;
        private int _quality = 4;
        #endregion

        #region Constructor

        public FeedbackViewModel()
        {
            // Read once at construction, so later changes to Globals.IsForArchicad are not
            // reflected here.
            IsForArchicad = Globals.IsForArchicad;
        }

        #endregion

        #region Proprerties

        public bool IsForArchicad
        {
            get
            {
                return _isForArchicad;
            }

            set
            {
                _isForArchicad = value;
                RaisePropertyChanged("IsForArchicad");
            }
        }

        public int Needs
        {
            get { return _needs; }
            set
            {
                // The equality guard means assigning the current value neither enables the form
                // nor raises notifications.
                if (_needs != value)
                {
                    _needs = value;
                    IsEnabled = true;
                    RaisePropertyChanged("Needs");
                    // The IsEnabled setter already notifies when the value first becomes true.
                    // This line raises the notification again on every later edit, even though the
                    // value stays true.
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        public int Ease
        {
            get { return _ease; }
            set
            {
                if (_ease != value)
                {
                    _ease = value;
                    IsEnabled = true;
                    RaisePropertyChanged("Ease");
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        public int Quality
        {
            get { return _quality; }
            set
            {
                if (_quality != value)
                {
                    _quality = value;
                    IsEnabled = true;
                    RaisePropertyChanged("Quality");
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        public string Comments
        {
            get { return _comments; }
            set
            {
                if (_comments != value)
                {
                    _comments = value;
                    IsEnabled = true;
                    RaisePropertyChanged("Comments");
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        public string Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    IsEnabled = true;
                    RaisePropertyChanged("Source");
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        public ICommand SaveFeedback
        {
            get
            {
                // Created on first read and then reused. No CanExecute is supplied, so the command
                // runs whether or not IsEnabled is true.
                return _saveFeedback ?? (_saveFeedback = new RelayCommand(SendFeedbackEmail));
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // The setter raises a notification only when the value actually changes.
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        #endregion

        #region Methods
        private void SendFeedbackEmail()
        {
            // An out-of-range rating throws during this conversion, before any email is composed.
            // Source and Comments are never initialized, so they may be null, and concatenating
            // null into the body below yields empty text.
            Feedback feedback = new Feedback
            {
                Needs = ConvertToStringRating(Needs),
                Ease = ConvertToStringRating(Ease),
                Quality = ConvertToStringRating(Quality),
                Source = Source,
                Comments = Comments
            };

            //Composing the body of email
            string emailBody = "<p>Feedback details: </p> " +
                                "<p>1.\tOverall, how well does BIMWIZARD® meet your needs? " + feedback.Needs + "</p>" +
                                "<p>2.\tHow easy was it to navigate and use BIMWIZARD®? " + feedback.Ease + "</p>" +
                                "<p>3.\tHow do you find the quality of the generated Obvivel Revit families? " + feedback.Quality + "</p>" +
                                "<p>4.\tHow did you hear about BIMWIZARD® (please specify if publication or website)? " + feedback.Source + "</p>" +
                                "<p>5.\tDo you have any comments or suggestions on how we can improve BIMWIZARD®? " + feedback.Comments + "</p>";

            string subject = "New feedback from BimEdge";
            //Sending email
            bool emailSent = EmailHelper.SendEmail(emailBody, subject);
            // The message box blocks until the user dismisses it. The bool returned by SendEmail
            // selects either the thanks or the retry message.
            System.Windows.Forms.MessageBox.Show(emailSent ? "Thank you for your feedback." : "Error: Please try again later.");
        }

        /// <summary>
        /// Maps 0 to 4 onto labels in ascending order, for example 2 gives "Somewhat well". Any
        /// other value throws a general Exception, which propagates out of SendFeedbackEmail and
        /// out of the command.
        /// </summary>
        private string ConvertToStringRating(int rating)
        {
            switch (rating)
            {
                case 0: return "Not at all well";
                case 1: return "Not so well";
                case 2: return "Somewhat well";
                case 3: return "Very well";
                case 4: return "Extremely well";
                default: throw new Exception("Sorry, there's been an issue converting your ratings for feedback!");
            }
        }

        #endregion
    }
}
