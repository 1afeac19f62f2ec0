/*
 * Caliburn.Micro screen behind the update window, holding the texts, update list and current page
 * that the view binds to. The Navigate methods queue their changes on the application dispatcher,
 * so the flow may call them from worker threads; each sets its texts first and the page last.
 * Changing UpdatePage also refreshes the spinner and minimize flags and re-evaluates whether the
 * close command can run. Accepting and filling the approve list are reported outward through
 * events rather than acted on here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using Caliburn.Micro;
using Tobii.Common.Logging;
using Tobii.EyeX.Common.Commands;
using Tobii.EyeX.Common.WindowsRegistry;
using Tobii.EyeX.Interaction.UI.Common.Localization;

namespace Tobii.EyeX.Interaction.Tray.Updates.ViewModel
{
    public class UpdateViewModel : Screen
    {
        /// <summary>
        /// Starts as CheckingForUpdates, the enum's default value.
        /// </summary>
        private UpdatePage _updatePage;
        private ObservableCollection<UpdateItem> _updates = new ObservableCollection<UpdateItem>();
        private string _headerText;
        private string _description;
        private string _supportLink;

        public UpdateViewModel()
        {
            // Closing is allowed only on the approve and completed pages; the UpdatePage setter
            // re-raises CanExecuteChanged so buttons follow page changes.
            CloseCommand = new DelegateCommand(CloseDialog, () =>
                UpdatePage == UpdatePage.ApproveUpdates
                ||
                UpdatePage == UpdatePage.Completed);
        }

        public event EventHandler UpdatesAccepted;
        public event EventHandler UpdatesChecked;

        public ObservableCollection<UpdateItem> Updates
        {
            get { return _updates; }
            set
            {
                _updates = value;
                NotifyOfPropertyChange("Updates");
            }
        }

        /// <summary>
        /// Spinner and minimize button share one rule: visible only on the two waiting pages.
        /// </summary>
        public bool ShowSpinner
        {
            get
            {
                return UpdatePage == UpdatePage.CheckingForUpdates
                       ||
                       UpdatePage == UpdatePage.Updating;
            }
        }

        public bool ShowMinimizeButton
        {
            get
            {
                return UpdatePage == UpdatePage.CheckingForUpdates
                       ||
                       UpdatePage == UpdatePage.Updating;
            }
        }

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                NotifyOfPropertyChange("HeaderText");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                NotifyOfPropertyChange("Description");
            }
        }

        public string SupportLink
        {
            get { return _supportLink; }
            set
            {
                _supportLink = value;
                NotifyOfPropertyChange("SupportLink");
            }
        }

        public DelegateCommand CloseCommand { get; }

        /// <summary>
        /// Only raises UpdatesAccepted; starting the install is left to the subscriber.
        /// </summary>
        public void Accept()
        {
            var handlers = UpdatesAccepted;
            if (handlers != null)
            {
                handlers(this, EventArgs.Empty);
            }
        }

        public void CloseDialog()
        {
            TryCloseAsync();
        }

        /// <summary>
        /// Same close request as CloseDialog, kept as a separate action.
        /// </summary>
        public void Cancel()
        {
            TryCloseAsync();
        }

        public void Support()
        {
            try
            {
                // A Win32Exception is swallowed without logging; any other failure is logged along
                // with the link.
                Process.Start(SupportLink);
            }
            catch (Win32Exception)
            {
                // Most like a "SupportLink" is set but no program has registered itself as default on the OS.
            }
            catch (Exception exception)
            {
                this.LogError("Method 'Support' in UpdateViewModel caught an exception when starting " + SupportLink, exception);
            }     
        }

        public UpdatePage UpdatePage
        {
            get { return _updatePage; }
            set
            {
                _updatePage = value;
                NotifyOfPropertyChange("UpdatePage");
                // ShowSpinner and ShowMinimizeButton derive from the page, so they must be
                // re-announced on each change.
                NotifyOfPropertyChange(() => ShowSpinner);
                NotifyOfPropertyChange(() => ShowMinimizeButton);
                CloseCommand.RaiseCanExecuteChanged();
            }
        }

        public void NavigateToCheckForUpdatesPage()
        {
            Application.Current.Dispatcher
                .InvokeAsync(() =>
                {
                    HeaderText = LanguageResources.UpdateView_MessageHeading_CheckForUpdatesHeader;
                    Description = LanguageResources.General_MessageBody_UpdatingDescription;
                    // Clears any FAQ link left from a previous completed page.
                    SupportLink = "";
                    UpdatePage = UpdatePage.CheckingForUpdates;
                });
        }

        public void NavigateToApproveUpdatesPage(IEnumerable<UpdateItem> updates)
        {
            Application.Current.Dispatcher
                .InvokeAsync(() =>
                {
                    // Replaces the contents in place instead of assigning a new collection, so
                    // bindings keep the same instance; enumerating updates here runs any deferred
                    // query on the UI thread.
                    Updates.Clear();
                    foreach (var update in updates)
                    {
                        Updates.Add(update);
                    }

                    // Raised before the page switch, with the list already filled.
                    var handlers = UpdatesChecked;
                    if (handlers != null) handlers(this, EventArgs.Empty);
                    
                    // Header and description are not changed here, so the checking page's texts
                    // remain.
                    UpdatePage = UpdatePage.ApproveUpdates;                    
                });
        }

        public void NavigateToUpdatingPage()
        {
            Application.Current.Dispatcher
                .InvokeAsync(() =>
                {
                    HeaderText = LanguageResources.UpdateView_MessageHeading_UpdatingHeader;
                    Description = LanguageResources.General_MessageBody_UpdatingDescription;
                    SupportLink = "";
                    UpdatePage = UpdatePage.Updating;                   
                });
        }

        public void NavigateToCompletedPage(string header, string description, bool showFaq = false)
        {
            Application.Current.Dispatcher
                .InvokeAsync(() =>
                {
                    var supportLink = string.Empty;

                    // Without showFaq the link is cleared, so a stale FAQ link never carries over.
                    if (showFaq)
                    {
                        supportLink = SupportLinkHelper.GetFaqLink();
                    }

                    HeaderText = header;
                    Description = description;
                    SupportLink = supportLink;
                    UpdatePage = UpdatePage.Completed;
                });
        }
    }

    /// <summary>
    /// Window steps; the flow uses Completed for error and no-updates endings, while a successful
    /// install closes the window instead.
    /// </summary>
    public enum UpdatePage
    {
        CheckingForUpdates,
        ApproveUpdates,
        Updating,
        Completed
    }
}
