/*
 * Backs a tray-panel feedback form: it holds the typed text and a grade, swaps a localized
 * placeholder in and out of the text box as focus changes, and sends both through FeedbackService.
 * Send runs under a busy marker with a fresh cancellation source, and Hide and Cancel cancel that
 * source, so a send interrupted by hiding ends by hiding rather than by showing a confirmation.
 * After a successful send the form returns to the placeholder and default grade, shows a result
 * message for 1.5 seconds, then hides. The window height follows the height adjustor and is
 * re-announced on the UI thread whenever the adjustor reports a change.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Tray.TrayPanel;
using Tobii.EyeX.Interaction.Tray.TrayPanel.Feedback;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public class SendFeedbackViewModel : BaseTrayPanelScreen
    {
        private readonly FeedbackService _feedbackService;
        private readonly ITrayPanelHeightAdjustor _trayPanelHeightAdjustor;
        private string _feedBack;
        private FeedbackGrade _feedbackGrade;
        private bool _showResultMessage;
        /// <summary>
        /// The placeholder also serves as the "nothing typed" marker: Send sends an empty string
        /// while the text still equals it.
        /// </summary>
        private readonly string _defaultFeedBack = LanguageResources.SendFeedback_Body_WriteFeedbackHere;
        /// <summary>
        /// Never assigned, so it holds the enum's default value; it is used to restore the grade
        /// after a send or a cancel.
        /// </summary>
        private readonly FeedbackGrade _defaultFeedbackGrade;

        /// <summary>
        /// Replaced on every Send; CancelSendFeedback cancels whichever source the latest Send
        /// created.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private Task _sendFeedbackTask;

        public SendFeedbackViewModel(FeedbackService feedbackService, IContext context, IWindowForegrounder windowForegrounder,
            ITrayPanelHeightAdjustor trayPanelHeightAdjustor) : base(context, windowForegrounder)
        {
            _feedbackService = feedbackService;
            _trayPanelHeightAdjustor = trayPanelHeightAdjustor;
            _trayPanelHeightAdjustor.TrayPanelHeightChanged += (sender, args) =>
            {
                // The notification is marshalled to the UI thread so bindings re-read WindowHeight
                // there, whichever thread raised the event.
                Execute.OnUIThreadAsync(async () =>
                {
                    NotifyOfPropertyChange(() => WindowHeight);
                });
            };
            FeedBack = _defaultFeedBack;
            Grade = _defaultFeedbackGrade;
        }

        public string FeedBack
        {
            get { return _feedBack; }
            set
            {
                // Equal values return early, so no redundant change notification is raised.
                if (value == _feedBack) return;
                _feedBack = value;
                NotifyOfPropertyChange();
            }
        }

        public FeedbackGrade Grade
        {
            get { return _feedbackGrade; }
            set
            {
                if (value == _feedbackGrade) return;
                _feedbackGrade = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// After a grade is picked, the form's focus scope is pointed at the feedback box so typing
        /// can follow.
        /// </summary>
        public void SetGrade(FeedbackGrade grade)
        {
            Grade = grade;
            SetFocusInTextBox();
        }

        public bool ShowResultMessage
        {
            get { return _showResultMessage; }
            set
            {
                if (value.Equals(_showResultMessage)) return;
                _showResultMessage = value;
                NotifyOfPropertyChange();
            }
        }

        public override double WindowHeight => _trayPanelHeightAdjustor.Height;

        public override double WindowWidth => 400;


        public async void Send()
        {
            using (new TrayPanelBusyMarker(this, true, true))
            {
                _cancellationTokenSource = new CancellationTokenSource();
                // Example: if the user never typed, FeedBack still equals the placeholder, so only
                // the grade and an empty body are sent.
                _sendFeedbackTask = _feedbackService.Send(Grade, FeedBack == _defaultFeedBack ? "" : FeedBack, _cancellationTokenSource.Token);
                try
                {
                    await _sendFeedbackTask;
                }
                catch (TaskCanceledException)
                {
                    this.LogInfo("Cancelled send feedback");
                }
                catch (HttpRequestException e)
                {
                    // The form keeps the feedback and no confirmation is shown.
                    this.LogError("Failed to send feedback", e);
                    return;
                }
            }
            // Read after the busy marker is disposed; if Hide or Cancel ran while the send was
            // pending, the form only hides and skips the confirmation.
            if(_cancellationTokenSource.IsCancellationRequested)
            {
                Hide();
                return;
            }
            // Reset runs while the text may still be empty; the placeholder and default grade are
            // then set explicitly.
            Reset();
            ShowResultMessage = true;
            FeedBack = _defaultFeedBack;
            Grade = _defaultFeedbackGrade;
            // The 1500 ms delay is how long the confirmation stays visible; clearing it and hiding
            // are routed through the UI thread.
            await Task.Delay(1500).ContinueWith(t => Execute.OnUIThreadAsync(async () =>
            {
                ShowResultMessage = false;
                Hide();
            }));
        }

        private void CancelSendFeedback()
        {
            // Null until the first Send.
            if (_cancellationTokenSource == null) return;
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Every hide cancels a pending send first, which sends Send down its hide-only path.
        /// </summary>
        public override void Hide()
        {
            CancelSendFeedback();
            base.Hide();
        }

        /// <summary>
        /// Unlike Hide alone, this also discards the typed text and the grade.
        /// </summary>
        public void Cancel()
        {
            CancelSendFeedback();
            Hide();
            FeedBack = _defaultFeedBack;
            Grade = _defaultFeedbackGrade;
        }

        public void HandleTextBoxGotFocus()
        {
            // Only the placeholder is cleared; text the user typed is kept.
            if (FeedBack == _defaultFeedBack)
                FeedBack = "";
        }

        public void HandleTextBoxLostFocus()
        {
            // Putting the placeholder back into an empty box keeps the "nothing typed" marker
            // consistent for Send.
            if (FeedBack == "")
                FeedBack = _defaultFeedBack;
        }

        /// <summary>
        /// Runs when the view becomes visible and after a successful send; clearing keyboard focus
        /// means the box does not start focused.
        /// </summary>
        public void Reset()
        {
            if (FeedBack == "")
                FeedBack = _defaultFeedBack;
            Keyboard.ClearFocus();
        }

        private void SetFocusInTextBox()
        {
            // Expects the view to be a Window; if the element named FocusScope or the one named
            // FeedBack is missing, nothing happens.
            var view = (Window)GetView();
            var scope = view.FindName("FocusScope") as DependencyObject;
            var element = view.FindName("FeedBack") as IInputElement;
            if (scope != null && element != null)
            {
                FocusManager.SetFocusedElement(scope, element);
            }
        }
    }
}
