/*
 * Caliburn.Micro screen holding the text and visibility flags of a progress message window. Each
 * setter stores its value and raises a change notification every time, even when the value is
 * unchanged, so bound views refresh on every assignment.
 */
using Caliburn.Micro;

namespace Tobii.EyeX.Interaction.Tray.Updates.ViewModel
{
    public class ProgressMessageViewModel : Screen
    {
        /// <summary>
        /// Defaults are an empty support link, the spinner on and the OK button off; CloseButton
        /// stays false until it is set, and the body rows default to empty strings.
        /// </summary>
        public ProgressMessageViewModel(string headerText, string title, string bodyTextRow1 = "", string bodyTextRow2 = "")
        {
            this.Title = title;
            this.HeaderText = headerText;
            this.BodyTextRow1 = bodyTextRow1;
            this.BodyTextRow2 = bodyTextRow2;
            this.SupportLink = "";
            this.Spinner = true;
            this.OkButton = false;
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // nameof keeps the notified name in step with the property if it is renamed.
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        private string _headerText;

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                NotifyOfPropertyChange(nameof(HeaderText));
            }
        }


        private string _bodyTextRow1;
        public string BodyTextRow1
        {
            get { return _bodyTextRow1; }
            set
            {
                _bodyTextRow1 = value;
                NotifyOfPropertyChange(nameof(BodyTextRow1));
            }
        }

        private string _bodyTextRow2;


        public string BodyTextRow2
        {
            get { return _bodyTextRow2; }
            set
            {
                _bodyTextRow2 = value;
                NotifyOfPropertyChange(nameof(BodyTextRow2));
            }
        }

        private string _supportLink;

        public string SupportLink
        {
            get { return _supportLink; }
            set
            {
                _supportLink = value;
                NotifyOfPropertyChange(nameof(SupportLink));
            }
        }


        /// <summary>
        /// Starts true in the constructor, unlike the other flags.
        /// </summary>
        private bool _spinner;
        public bool Spinner
        {
            get { return _spinner; }
            set
            {
                _spinner = value;
                NotifyOfPropertyChange(nameof(Spinner));
            }
        }

        /// <summary>
        /// False by default; ProgressMessageView.Create sets it, and SetAutoClose turns it off.
        /// </summary>
        private bool _closeButton;

        public bool CloseButton
        {
            get { return _closeButton; }
            set
            {
                _closeButton = value;
                NotifyOfPropertyChange(nameof(CloseButton));
            }
        }

        /// <summary>
        /// False from the constructor; unlike CloseButton, Create does not set it.
        /// </summary>
        private bool _okButton;

        public bool OkButton
        {
            get { return _okButton; }
            set
            {
                _okButton = value;
                NotifyOfPropertyChange(nameof(OkButton));
            }
        }
    }
}
